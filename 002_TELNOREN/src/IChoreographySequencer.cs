/// <summary>
/// Plays the battle's move results one after another: a new move history is handed over only when
/// the sequencer says it can take one. ChoreographySequencer stages them; the headless one accepts
/// and drops them.
/// </summary>
public interface IChoreographySequencer
{
	bool CanExecuteMove();

	void ExecuteMove(MoveHistory moveHistory);
}
