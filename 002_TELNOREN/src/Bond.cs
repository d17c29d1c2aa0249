/*
 * Data holder for a bond: active and team flags, its info, and its characters.
 */
using System.Collections.Generic;

public class Bond
{
  public bool                   IsActive { get; set; }
  public bool                   IsTeamBond { get; set; }
  public BondInfo               BondInfo { get; set; }
  public List<CharacterInstance> Characters { get; set; }
}
