/*
 * Exposes a PvP battle's settings from the PvPBattle data source. Only the victory reward summary
 * id is read once, in OnSetup; it is normalized by GetNullableLowercasedString and validated as a
 * ScriptedBattleRewards reference. The other values are read from the JSON record each time they
 * are accessed.
 */
using System;
using Json;

[ValidationJsonInitializer( "Setup" )]
[ValidateDataSourceReference( "ScriptedBattleRewards", "BattleVictoryRewardSummary", false )]
[DataSource( "PvPBattle", "/../ProtoDBData/PvPBattle" )]
public class PvPBattlePrototype : Prototype
{
  public long CooldownAfterAbandon { get { return _data["CooldownAfterAbandon"].AsLong; } }
	public long ShieldCooldownAfterResume { get { return _data["ShieldCooldownAfterResume"].AsLong; } }
  public long NodeHarvestTime { get { return _data["NodeHarvestTime"].AsLong; } }
  public String BattleVictoryRewardSummary { get { return this._battleVictoryRewardSummary; } }
  public int RelativeMatchmakingBand { get { return _data["RelativeMatchmakingBand"].AsInt; } }
  public int BattleCostStamina { get { return _data["BattleCostStamina"].AsInt; } }
  public int PvPPoints { get { return _data["PvPPoints"].AsInt; } }

  protected override void OnSetup()
  {
    this._battleVictoryRewardSummary = FrameworkHelpers.GetNullableLowercasedString( this._data["BattleVictoryRewardSummary"].AsString );
  }

  private string _battleVictoryRewardSummary;
}
