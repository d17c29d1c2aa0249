/*
 * Loads a battle's replay data asynchronously, then forwards the battle to the camera intro state.
 * On entry it listens for the replay-loaded event and asks OutpostManager to load data by the
 * battle's replay ID. When the event arrives, the data string is stored on the combat state and
 * the intro state is entered. Battles flagged IsReplay only log an error and stay in this state.
 */
using UnityEngine;

public class TurnBasedCombatReplayState : RALTARIOGameState, IEventListener
{
    public static readonly string StateKey = "TurnBasedCombatReplayState";
    public override string Name { get { return StateKey; } }

    private BattleInstance _battle;

    public override void OnStateEntered(object param)
    {
        _battle = param as BattleInstance;
        // The listener is registered before the load request, so an event raised during
        // LoadBattleReplay is still received. OnStateExited detaches it on every path.
        App.GetEventManager().AddListener(this, OutpostManager.BattleReplayLoadedEventName);

        if (_battle.IsReplay)
        {
            LoggingManager.LogError("Replay is no longer supported");
            return;
        }

        OutpostManager outpostManager = App.GetProfile().OutpostManager;
        outpostManager.LoadBattleReplay(_battle.BattleReplayDataID);
    }

    public override void OnStateExited()
    {
        App.GetEventManager().DetachListener(this, OutpostManager.BattleReplayLoadedEventName);
        _battle = null;
    }

    private void SwitchToCombatState(string replayData)
    {
        TurnBasedCombatState combatState = App.GetGameStateManager().GetState(TurnBasedCombatState.StateKey) as TurnBasedCombatState;
        // The replay data goes directly onto the combat state object, because the intro state only
        // forwards the BattleInstance.
        combatState.BattleReplayData = replayData;
        App.SwitchToState(TurnBasedCombatCameraIntroState.StateKey, _battle, false);
    }

    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == OutpostManager.BattleReplayLoadedEventName)
        {
            string replayData = evt.GetData() as string;
            SwitchToCombatState(replayData);
        }

        return false;
    }
}
