/*
 * Holds the rewards for a scripted battle as up to four parallel slots of type, id and amount. The
 * constructor sizes the three arrays to MaxRewards, and OnSetup fills slot i from keys numbered
 * i+1. For example, slot 0 reads RewardType1, RewardId1 and RewardAmount1.
 */
using System;
using Json;

[ValidationJsonInitializer( "Setup" )]
[ValidateDataSourceReference( "ScriptedBattle", "ScriptedBattleId", false )]
[ValidateDataSourceReference( new String[] { "Currency", "Character" }, "RewardIDs", true )]
[DataSource( "ScriptedBattleRewards", "/../ProtoDBData/ScriptedBattleRewards" )]
public class ScriptedBattleRewardsPrototype : Prototype
{
	// This sets both the array lengths and how many numbered key sets OnSetup reads.
	public static readonly int MaxRewards = 4;

  public String ScriptedBattleId { get; private set; }
  public String[] RewardTypes { get; private set; }
  public String[] RewardIDs { get; private set; }
  public Int64[] RewardAmounts { get; private set; }

  public ScriptedBattleRewardsPrototype()
  {
    RewardTypes = new String[MaxRewards];
    RewardIDs = new String[MaxRewards];
    RewardAmounts = new Int64[MaxRewards];
  }

  protected override void OnSetup()
  {
    ScriptedBattleId = FrameworkHelpers.GetNullableLowercasedString( _data["ScriptedBattleId"].AsString );

    for ( int i = 0; i < MaxRewards; ++i )
    {
      RewardTypes[i] = _data["RewardType" + ( i + 1 )].AsString;
      RewardIDs[i] = _data["RewardId" + ( i + 1 )].AsString;
      RewardAmounts[i] = _data["RewardAmount" + ( i + 1 )].AsLong;
    }
  }
}
