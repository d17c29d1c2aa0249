/*
 * Places characters on the idle nodes of a superteam layout and moves the main camera to that
 * layout's viewpoint. _activePositions holds the layout in use. SpawnDefault and ClearSuperteam
 * reset it. SpawnSuperteam swaps it for the layout chosen for a superteam, first moving already
 * spawned characters onto the matching new nodes and then filling or emptying each node. Entering
 * the room snaps the camera to the default layout; OnRoomEntered then spawns defaults if no layout
 * is active and tweens the camera. Exiting stops the position tween and despawns every node.
 */
using UnityEngine;

/// <summary>
/// Manages the array of idle positions at the Superteam bay, as well as popping them in and out depending on
/// whether a valid superteam exists and is selected.
/// </summary>
public class SuperteamWatchtowerRoom : WatchtowerRoom {
	
	public SuperteamLayout superteamLayout;

	public static readonly string RoomName = "SuperteamsRoom";

	public SuperteamLayoutPositions ActivePositions {
		get { return _activePositions; }
	}
	
	/// <summary>
	/// Layout whose nodes currently hold spawned characters. It is null after ClearSuperteam, which
	/// is how OnRoomEntered knows to respawn the defaults.
	/// </summary>
	private SuperteamLayoutPositions _activePositions;
	/// <summary>
	/// Kept so OnRoomExited can disable the camera position tween; the rotation tween is not kept.
	/// </summary>
	private TweenPosition tweenPosition;

	/// <summary>
	/// Added to the camera target only when the screen's aspect ratio is 4:3.
	/// </summary>
	public Vector3 iPadOffset = Vector3.zero;

    protected override void OnSetup()
    {
        SpawnDefault();
    }

    protected override System.Collections.IEnumerator RoomEnterCoroutine(object param)
    {
        // With no layouts configured, the camera is left where it is.
        if (superteamLayout.layouts != null && superteamLayout.layouts.Length > 0)
        {
            SuperteamLayoutPositions positions = superteamLayout.GetDefaultLayout();
            Transform camTransform = Camera.main.transform;
            // Sets the camera at once, without tweening; OnRoomEntered then tweens it from here.
            camTransform.position = positions.cameraPosition.position;
            camTransform.rotation = positions.cameraPosition.rotation;
        }
        yield break;
    }

    protected override void OnRoomEntered()
    {
        if (_activePositions == null)
        {
            SpawnDefault();
        }
        TweenCamera();
    }

	protected override void OnRoomExited(WatchtowerRoom nextRoom) {
		if (tweenPosition != null) {
			tweenPosition.enabled = false;
		}
		
		ClearSuperteam();
	}
	
	public void SpawnDefault() {
		// Despawns the old layout's nodes before _activePositions is replaced, since
		// ClearSuperteam reaches only the nodes of the active layout.
		ClearSuperteam();

		_activePositions = superteamLayout.GetDefaultLayout();
		for (int nodeIndex = 0, nodeCount = _activePositions.NumPositions; nodeIndex < nodeCount; nodeIndex++) {
			AmbientSpawnNode node = _activePositions.GetPosition(nodeIndex).position;
			_spawner.SpawnDefault(node);
		}
	}
	
	public void SpawnSuperteam(SuperteamInstance superteam) {
		// _app is null before Setup and after Teardown, and nothing can be spawned without it.
		if (_app == null)
			return;

		IProfile profile = _app.GetHeroLibraryUIController().CurrentProfileInspecting;

		int numHeroesInSuperteam = superteam.Heroes.Count;
		var ownedCharacters = profile.CharacterManager.OwnedCharacters;
		SuperteamLayoutPositions newPositions = superteamLayout.GetLayoutForSuperteam(superteam, ownedCharacters);

		// Unless, this is the first time, compare new layout positions to previous and update node children accordingly
		if (_activePositions != newPositions) {
			// Must run before _activePositions is reassigned, because it reads the old layout's
			// nodes.
			RepositionSuperteam(newPositions, superteam, ownedCharacters);

			// Set our currently active position list to the new list
			_activePositions = newPositions;
			TweenCamera();
		}

		// Node index i takes superteam.Heroes[i]. Nodes past the hero count, or heroes not among
		// the owned characters, get a null character and are emptied. For example, 3 heroes on a
		// 5-node layout respawn nodes 0 to 2 and despawn nodes 3 and 4.
		for (int nodeIndex = 0, nodeCount = _activePositions.NumPositions; nodeIndex < nodeCount; nodeIndex++) {
			AmbientSpawnNode node = _activePositions.GetPosition(nodeIndex).position;

			CharacterInstance character = null;
			if (nodeIndex < numHeroesInSuperteam) {
				string locator = superteam.Heroes[nodeIndex];
				character = CharacterManager.GetCharacterById(locator, ownedCharacters);
			}

			UpdateActiveNode(node, nodeIndex, numHeroesInSuperteam, character);
		}
	}
	
	private void TweenCamera() {
		// A layout without a camera position leaves the camera alone. Otherwise position and
		// rotation both ease over 0.3 seconds.
		if (_activePositions.cameraPosition != null) {
			Vector3 adjustedCameraPosition = _activePositions.cameraPosition.position;
			if (AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3) {
				adjustedCameraPosition += iPadOffset;
			}

			GameObject camera = Camera.main.gameObject;
			tweenPosition = TweenPosition.Begin(camera, 0.3f, adjustedCameraPosition);
			tweenPosition.method = UITweener.Method.SmoothStep;
			TweenRotationQuaternion tweenRotation = TweenRotationQuaternion.Begin(
				camera, 0.3f, _activePositions.cameraPosition.rotation);
			tweenRotation.method = UITweener.Method.SmoothStep;
		}
	}

	private void UpdateActiveNode(AmbientSpawnNode node, int nodePosition, int numHeroesInSuperteam,
		CharacterInstance character) {
		bool haveCharacter = false;
		// Specifically check "nodePosition" and "numHeroesInSuperteam" so that we can remove things that are
		// to dismissed after the superteam is updated, as is the case with Zatanna's card.
		if (nodePosition < numHeroesInSuperteam && character != null) {
			// Clears whatever the node held, including a character moved there by
			// RepositionSuperteam, before the new character is spawned.
			_spawner.Despawn(node);
			_spawner.Spawn(_app.GetAssetManager(),
				character, character.GetPrototype(), node);
			haveCharacter = true;
		}

		if (!haveCharacter) {
			_spawner.Despawn(node);
		}
	}
	
	public void RepositionSuperteam(SuperteamLayoutPositions newPositions, SuperteamInstance superteam,
		System.Collections.Generic.List<CharacterInstance> ownedCharacters) {
		// Loops over the old layout's node count and indexes the new layout with it, so the new
		// layout must have at least as many positions.
		if (_activePositions != null) {
			// Compare the old to the new and transfer children over
			for (int nodeIndex = 0, nodeCount = _activePositions.NumPositions; nodeIndex < nodeCount; nodeIndex++) {
				AmbientSpawnNode oldNode = _activePositions.GetPosition(nodeIndex).position;
				AmbientSpawnNode newNode = newPositions.GetPosition(nodeIndex).position;
				TransferNodeChildren(oldNode, newNode);
			}
		}
	}
	
	public void ClearSuperteam() {
		if (_activePositions != null) {
			for (int nodeIndex = 0, nodeCount = _activePositions.NumPositions; nodeIndex < nodeCount; nodeIndex++) {
				AmbientSpawnNode node = _activePositions.GetPosition(nodeIndex).position;
				ClearNode(node);
			}
			_activePositions = null;
		}
	}

	private void TransferNodeChildren(AmbientSpawnNode oldNode, AmbientSpawnNode newNode) {
		Transform oldTransform = oldNode.transform;
		if (oldTransform.childCount > 0) {
			Transform newTransform = newNode.transform;
			// Always takes child 0, because reparenting removes it from the old node and shifts
			// the rest down. The loop ends once the old node is empty.
			while (oldTransform.childCount > 0) {
				Transform child = oldTransform.GetChild(0);
				child.parent = newTransform;
				child.localPosition = Vector3.zero;
			}
		}
		// Moves the spawner's bookkeeping along with the transforms, so later Despawn calls on the
		// new node find the character.
		_spawner.TransferNodeId(oldNode.NodeId, newNode.NodeId);
	}

	private void ClearNode(AmbientSpawnNode node) {
		_spawner.Despawn(node);
	}
	
	private bool AnyCharacterSpawned() {
		bool anyFound = false;
		if (_activePositions != null) {
			for (int nodeIndex = 0, nodeCount = _activePositions.NumPositions; nodeIndex < nodeCount; nodeIndex++) {
				AmbientSpawnNode node = _activePositions.GetPosition(nodeIndex).position;
				// Stops at the first node with a character; with no active layout the result is
				// false.
				anyFound = _spawner.NodeHasCharacter(node);
				if (anyFound) {
					break;
				}
			}
		}
		return anyFound;
	}

	/// <summary>
	/// With no level and no cost, this room skips the unlock-data lookups in WatchtowerRoom.
	/// </summary>
	public override int PlayerLevelRequirement()
	{
		return WatchtowerRoom.ROOM_HAS_NO_LEVEL_REQUIREMENT; // no required level
	}

	public override System.Collections.Generic.List<Currency> CostRequirement()
	{
		return null; // no currency cost
	}
}
