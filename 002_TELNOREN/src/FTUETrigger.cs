/// <summary>
/// Names of the events that can start a tutorial step (FTUEManager.TriggerEvent); a step starts
/// when its "Trigger" in the FTUE data equals the name.
/// </summary>
public static class FTUETrigger
{
	public const string EnterWatchtowerTrigger = "EnterWatchtowerTrigger";
	public const string EnterWatchtowerAllianceTrigger = "EnterWatchtowerAllianceTrigger";
	public const string EnterWatchtowerRedAlertsTrigger = "EnterWatchtowerRedAlertsTrigger";
	public const string GoToRedAlertsScreenTrigger = "GoToRedAlertsScreenTrigger";
	public const string EnterRedAlertsTrigger = "EnterRedAlertsTrigger";
	public const string CampaignBattleSuccessTrigger = "CampaignBattleSuccessTrigger";
	public const string FourthCharacterVictoryRateMeTrigger = "FourthCharacterVictoryRateMeTrigger";
	public const string LegendaryDailyMissionsTrigger = "LegendaryDailyMissionsTrigger";
}
