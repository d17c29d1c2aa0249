/// <summary>
/// Battle view set up with a battle model. It reports CanExecuteMove and executes MoveHistory
/// entries.
/// </summary>
public interface IBattleView
{
	void Setup(RalveRen app, BattleModel battleModel);

	void Update();

	void Teardown();

	bool CanExecuteMove();

	void ExecuteMove(MoveHistory moveHistory);
}
