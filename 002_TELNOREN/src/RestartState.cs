/*
 * State whose entry loads the scene given by Files.deviceLoadingScene; exit does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartState : RALTARIOGameState {
    public static string StateKey = "RestartState";
    public override string Name { get { return StateKey; } }

    public override void OnStateEntered(object param) {
        SceneManager.LoadScene(Files.deviceLoadingScene);
    }

    public override void OnStateExited() {
    }
}
