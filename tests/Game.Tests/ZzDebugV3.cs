using Xunit;
[Collection("Game")]
public class ZzDebugV3
{
	private readonly GameSession _game;
	public ZzDebugV3(GameSession game) { _game = game; }
	[Fact]
	public void Dump()
	{
		string log = _game.BootLog;
		((WatchtowerState)_game.App.GetGameStateManager().GetCurrentState()).OpenStore(StoreProductType.Currency);
		log += "\n=== after OpenStore\n" + _game.Run("wait 5") + _game.Run("screen");
		DailySpinUIHub.Show();
		log += "\n=== after DailySpin\n" + _game.Run("wait 5") + _game.Run("screen");
		System.IO.File.WriteAllText("/tmp/v3/debug.txt", log);
	}
}
