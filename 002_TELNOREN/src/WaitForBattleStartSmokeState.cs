/// <summary>
/// Waits until the battle's controls exist, then hands over to BattleSmokeState.
/// </summary>
public class WaitForBattleStartSmokeState : WaitForObjectCreationSmokeState<BattleControlsHub, BattleSmokeState>
{
	public WaitForBattleStartSmokeState(SmokeTool smokeTool) : base(smokeTool)
	{
	}
}
