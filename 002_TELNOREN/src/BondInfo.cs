/// <summary>
/// Pairs a bond id with the move instance tied to it.
/// </summary>
public class BondInfo
{
  public string BondId { get; set; }
  public MoveInstance Move { get; set; }
}
