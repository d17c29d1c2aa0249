/*
 * Game state for the choreography tool. Entry forces offline mode after remembering the old
 * setting, clears three UI layers, mutes music, creates or reloads the tool manager and hides the
 * battle UI. Exit restores offline mode, closes the tool and shows the battle UI again. The scene
 * name lives in a player preference that both SceneID accessors trim to a bare name.
 */
using UnityEngine;

public class ChoreographyToolState : RALTARIOGameState {
	private bool _wasInOfflineMode;

    public static readonly string StateKey = "ChoreographyToolState";
	public override string Name { get { return StateKey; } }

    public override string SceneID {
        get {
			// An empty preference is replaced by a default and saved back. A stored value is
			// trimmed the same way as in the setter, so "Assets/Scenes/Arena.unity" gives "Arena",
			// but a value with no slash comes back whole, extension included.
			string sceneId = PlayerPrefs.GetString("choreoTool_attacker_scene", string.Empty);
			if (string.IsNullOrEmpty(sceneId)) {
				sceneId = "Themyscira_ Sphere_Of_Truth";
				PlayerPrefs.SetString("choreoTool_attacker_scene", sceneId);
			} else {
				int lastSlashIndex = sceneId.LastIndexOf('/');
				if (lastSlashIndex >= 0) {
					sceneId = sceneId.Substring(lastSlashIndex + 1);
					
					int lastDotIndex = sceneId.LastIndexOf('.');
					if (lastDotIndex >= 0) {
						sceneId = sceneId.Substring(0, lastDotIndex);
					}
				}
			}
			
			return sceneId;
		}

		set {
			string sceneId = value;
			int lastSlashIndex = sceneId.LastIndexOf('/');
			if (lastSlashIndex >= 0) {
				sceneId = sceneId.Substring(lastSlashIndex + 1);

				int lastDotIndex = sceneId.LastIndexOf('.');
				if (lastDotIndex >= 0) {
					sceneId = sceneId.Substring(0, lastDotIndex);
				}
			}

			PlayerPrefs.SetString("choreoTool_attacker_scene", sceneId);
		}
    }

	public override void OnStateEntered(object param) {
		UIManager uiManager = App.GetUIManager();

		// Read before it is overwritten so that OnStateExited can restore it.
		_wasInOfflineMode = App.GetNetworkManager().OfflineMode;
		App.GetNetworkManager().OfflineMode = true;
		uiManager.DismissAllFromLayer(80, false);
		uiManager.DismissAllFromLayer(90, false);
		uiManager.DismissAllFromLayer(30, false);

		MusicManager musicManager = App.GetMusicManager();
		musicManager.MusicEnabled = false;

		// A tool manager already in the scene is reused and only reloads its characters, so Setup
		// runs once for each object created.
		ChoreographyToolManager toolManager = GameObject.FindObjectOfType<ChoreographyToolManager>();
		if (toolManager == null) {
			GameObject go = new GameObject("ChoreographyTool");
			toolManager = go.AddComponent<ChoreographyToolManager>();
			toolManager.Setup();
		} else {
			toolManager.ReloadCharacters();
		}

		App.GetEventManager().TriggerEvent(new ObjectEvent(BattleUIController.SuppressBattleUIEventName, true));
	}

	public override void OnStateExited() {
		App.GetNetworkManager().OfflineMode = _wasInOfflineMode;
		App.GetEventManager().TriggerEvent(new ObjectEvent(ChoreographyToolManager.CloseToolEvent));
		App.GetEventManager().TriggerEvent(new ObjectEvent(BattleUIController.SuppressBattleUIEventName, false));
	}
}
