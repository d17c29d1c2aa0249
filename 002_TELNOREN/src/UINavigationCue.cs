using UnityEngine;

public class UINavigationCue : MonoBehaviour {

    // The UI key that will be used for activating the navigation point.
    // It is appended to the highest UI layer through the UI manager.
    public string navigationPointUIKey = string.Empty;

    // Set once the navigation point has been activated, so it is only triggered once.
    private bool _hasBeenTriggered = false;

    void Start() {

        // Start tries once; Update keeps retrying every frame until the app, UI manager and asset
        // manager are ready.
        if (!_hasBeenTriggered) {

            _hasBeenTriggered |= AttemptToTrigger();
        }
    }

    void Update() {

        if (!_hasBeenTriggered) {

            _hasBeenTriggered |= AttemptToTrigger();
        }
    }

    private bool AttemptToTrigger() {

        // With an empty key this never succeeds, so Update keeps checking every frame.
        if (navigationPointUIKey != string.Empty &&
            RalveRen.Instance != null &&
            RalveRen.Instance.GetUIManager() != null &&
            RalveRen.Instance.GetAssetManager().IsSetup) {

            RalveRen.Instance.GetUIManager().AppendToLayer(60, navigationPointUIKey, null, null);

            return true;
        }

        return false;
    }
}
