/*
 * State with no scene whose entry asks the app to pop back to its stalled phase; exit does
 * nothing.
 */
using UnityEngine;

public class StallState : RALTARIOGameState {
    public static readonly string StateKey = "StallState";
    public override string Name { get { return StateKey; } }

    public override string SceneID { get { return null; } }

    public override void OnStateEntered(object param) {
        App.PopToStalledPhase();
    }

    public override void OnStateExited() {
    }
}
