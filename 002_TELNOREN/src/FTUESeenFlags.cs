/// <summary>
/// Seen flags of the tutorial: each is kept in the player's profile once that part of the tutorial
/// was shown (ProfileData.HasSeen / TryMarkAsSeen), and the FTUE data names them in SeenFlag,
/// RequiredSeenFlag and NotSeenFlag. The value is the flag's name.
/// </summary>
public static class FTUESeenFlags
{
	public const string FirstBattleCompleted = "FirstBattleCompleted";
	public const string SecondBattleVictory = "SecondBattleVictory";
	public const string Campaign = "Campaign";
	public const string CharacterUnlock = "CharacterUnlock";
	public const string Gear = "Gear";
	public const string LevelUp = "LevelUp";
	public const string TalentTree = "TalentTree";
	public const string FirstViewOfSkills = "FirstViewOfSkills";
	public const string SecondViewOfSkills = "SecondViewOfSkills";
	public const string ThirdViewOfSkills = "ThirdViewOfSkills";
	public const string FirstViewOfSkillInfo = "FirstViewOfSkillInfo";
	public const string UnlockFourthCharacter = "UnlockFourthCharacter";
	public const string VictoryAfterFourthCharacter = "VictoryAfterFourthCharacter";
	public const string FTUEEnd = "FTUEEnd";
	public const string FTUEStore = "FTUEStore";
	public const string FTUEExtraBaneStarted = "FTUEExtraBaneStarted";
	public const string FTUEExtraBaneStoryMission = "FTUEExtraBaneStoryMission";
	public const string FTUEExtraBaneCollect = "FTUEExtraBaneCollect";
	public const string FTUEExtraBaneEnded = "FTUEExtraBaneEnded";
	public const string FTUEExtraUnlockBaneEnded = "FTUEExtraUnlockBaneEnded";
	public const string FTUEExtraBaneSwapEnd = "FTUEExtraBaneSwapEnd";
	public const string FTUEExtraAllianceSocial = "FTUEExtraAllianceSocial";
	public const string FTUEExtraPvpInspectPlayer = "FTUEExtraPvpInspectPlayer";
	public const string FTUExtraRedAlerts = "FTUExtraRedAlerts";
}
