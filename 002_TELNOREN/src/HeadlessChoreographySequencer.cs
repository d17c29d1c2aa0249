/*
 * A sequencer and battle view in which every method is empty. CanExecuteMove always returns true,
 * so moves are accepted without any playback.
 */
using UnityEngine;

public class HeadlessChoreographySequencer : IChoreographySequencer, IBattleView
{
    public void Setup(RalveRen app, BattleModel battleModel)
    {
    }

    public void Teardown()
    {
    }

    public void Update()
    {
    }

    public bool CanExecuteMove()
    {
        return true;
    }

    public void ExecuteMove(MoveHistory moveHistory)
    {
    }
}
