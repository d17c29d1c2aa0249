using UnityEngine;

/// <summary>
/// Battle view with no graphics: moves are never blocked or animated, and a finished simulation is
/// turned into the victory event.
/// </summary>
public class HeadlessBattleView : IEventListener, IBattleView
{
    private BattleModel _battleModel;

    public HeadlessBattleView()
    {
    }

    public void Setup(RalveRen app, BattleModel battleModel)
    {
        _battleModel = battleModel;
        // No choreography ever plays, so the battle always wants the next move.
        _battleModel.InputDesired = true;
        _battleModel.EventManager.AddListener(this, ArenaManager.SimArenaFinishEvent);
        _battleModel.EventManager.AddListener(this, BattleManager.CombatBeginEncounterEvent);
    }

    public void Update()
    {
    }

    public void Teardown()
    {
        // Must mirror the listener added in Setup; Setup must have run first or _battleModel is
        // null here.
        _battleModel.EventManager.DetachListener(this, ArenaManager.SimArenaFinishEvent);
        _battleModel.EventManager.DetachListener(this, BattleManager.CombatBeginEncounterEvent);
    }

    public bool CanExecuteMove()
    {
        return true;
    }

    public void ExecuteMove(MoveHistory moveHistory)
    {
    }

    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name == ArenaManager.SimArenaFinishEvent)
        {
            // Tell everyone in the cinematics that it's victory time!
            _battleModel.EventManager.QueueEvent(
            new ObjectEvent(TurnBasedCombatState.AllCombatPerformanceEndedEventName, ((SimArenaFinishData)evt.GetData()).IsConquered));
        }
        else if (name == BattleManager.CombatBeginEncounterEvent)
        {
            // No arena transition plays, so it is over at once.
            _battleModel.EventManager.QueueEvent(new ObjectEvent(BattleManager.CombatFinishedTransitionEvent, null));
        }
        // Returning false leaves the finish event unconsumed for other listeners.
        return false;
    }
}
