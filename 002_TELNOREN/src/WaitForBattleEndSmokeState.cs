/// <summary>
/// Waits until the rewards screen that follows a battle exists, then hands over to
/// BattleRewardsSmokeState.
/// </summary>
public class WaitForBattleEndSmokeState : WaitForObjectCreationSmokeState<RewardsV2UIController, BattleRewardsSmokeState>
{
	public WaitForBattleEndSmokeState(SmokeTool smokeTool) : base(smokeTool)
	{
	}
}
