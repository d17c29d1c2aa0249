/*
 * Exposes a matchmaking band's settings from the MatchmakingBand data source. Only the two reward
 * summary ids are read once, in OnSetup, through GetNullableLowercasedString, and the attributes
 * check that they name ScriptedBattleRewards records. The cooldowns, harvest time, stamina cost
 * and loot roll limit are read from the JSON record each time they are accessed.
 */
using System;
using Json;

[ValidationJsonInitializer( "Setup" )]
[DataSource( "MatchmakingBand", "/../ProtoDBData/MatchmakingBand" )]
[ValidateDataSourceReference( "ScriptedBattleRewards", "RestorationLootTableSummary", false )]
[ValidateDataSourceReference( "ScriptedBattleRewards", "BattleVictoryRewardSummary", false )]
public class MatchmakingBandPrototype : Prototype
{
  public long CooldownAfterAbandon { get { return _data["CooldownAfterAbandon"].AsLong; } }
	public long ShieldCooldownAfterResume { get { return _data["ShieldCooldownAfterResume"].AsLong; } }
  public long NodeHarvestTime { get { return _data["NodeHarvestTime"].AsLong; } }
  public String RestorationLootTableSummary { get { return this._restorationLootTableSummary; } }
  public String BattleVictoryRewardSummary { get { return this._battleVictoryRewardSummary; } }
  public int BattleCostStamina { get { return _data["BattleCostStamina"].AsInt; } }
  public int MaxLootTableRolls { get { return _data["MaxLootTableRolls"].AsInt; } }

  protected override void OnSetup()
  {
    this._restorationLootTableSummary = FrameworkHelpers.GetNullableLowercasedString( this._data["RestorationLootTableSummary"].AsString );
    this._battleVictoryRewardSummary = FrameworkHelpers.GetNullableLowercasedString( this._data["BattleVictoryRewardSummary"].AsString );
  }

  private string _restorationLootTableSummary;
  private string _battleVictoryRewardSummary;
}
