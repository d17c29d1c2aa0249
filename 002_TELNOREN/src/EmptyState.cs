/*
 * Loads the scene named by the global config's level-load setting on entry and reports that name
 * as SceneID; exit does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EmptyState : RALTARIOGameState {
    public static readonly string StateKey = "EmptyState";
    public override string Name { get { return StateKey; } }

    public override string SceneID { get { return App.GetGlobalConfig().levelLoadScene; } }

    public override void OnStateEntered(object param) {
        SceneManager.LoadScene(SceneID);
    }

    public override void OnStateExited() {
    }
}
