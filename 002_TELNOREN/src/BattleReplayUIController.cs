/*
 * Replay screen whose exit button switches the app to the watchtower state, passing no parameter.
 */
using UnityEngine;

public class BattleReplayUIController : UIElement
{
    public static readonly string UIKey = "battle.replay";

    public void OnExitReplayClicked()
    {
        var app = RalveRen.Instance;
        app.SwitchToState(WatchtowerState.StateKey, null);
    }
}
