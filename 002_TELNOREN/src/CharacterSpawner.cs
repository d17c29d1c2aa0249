using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps one entry per spawn node, keyed by NodeId, and swaps that node's content between a loading
/// spinner and a loaded character.
/// </summary>
public class CharacterSpawner : MonoBehaviour
{
	public static readonly string CharacterSpawnerAnimationContext = "Watchtower";
	private Dictionary<int, AssetSpawnerEntry> _spawnEntries;
	/// <summary>
	/// Spinner creation is deferred into this list and run in the next Update, not at request time.
	/// </summary>
	private List<System.Action> _defaultSpinnerLoadActions = new List<System.Action>();

	public enum AssetSpawnwerEntryLoadingState
	{
		Idle,
		Loading,
	}

	public enum AssetSpawnerEntryState
	{
		LoadingIcon,
		Character
	}

	public class AssetSpawnerEntry
	{
		public AssetSpawnerEntryState state;
		public AssetSpawnwerEntryLoadingState loadingState;
		public string protoId;
		public GameObject instance;
		public AmbientSpawnNode spawnNode;
		public AssetHandle<GameObject> prefab;
		public IEnumerator spawnCoroutine;
		/// <summary>
		/// Each new request bumps mod; an async load whose captured mod no longer matches is
		/// ignored, so a stale load cannot overwrite a newer request.
		/// </summary>
		public int mod = 0; // Spawn changes increments our modification number to ensure the instantiate operation is up to date
	}

	public GameObject EmptySlotPrefab;
	public GameObject LoadingPrefab;

	// Monobehaviour interface

	protected void Start()
	{
		_spawnEntries = new Dictionary<int, AssetSpawnerEntry>();
	}

	void Update()
	{
		if(_defaultSpinnerLoadActions.Count > 0)
		{
			// Count is read every pass, so actions added while the loop runs also execute before
			// the Clear.
			for(int i = 0; i < _defaultSpinnerLoadActions.Count; i++)
			{
				var action = _defaultSpinnerLoadActions[i];
				if(action != null)
					action();
			}
			_defaultSpinnerLoadActions.Clear();
		}
	}

	protected void OnDestroy()
	{
		if (_spawnEntries != null)
		{
			foreach (KeyValuePair<int, AssetSpawnerEntry> pair in _spawnEntries)
			{
				AssetSpawnerEntry entry = pair.Value;
				if (entry.prefab != null)
				{
					entry.prefab.Release();
					entry.prefab = null;
				}
				if (entry.instance != null)
				{
					GameObject.Destroy(entry.instance);
					entry.instance = null;
				}
			}
			_spawnEntries.Clear();
			_spawnEntries = null;
		}
	}

	public bool NodeHasCharacter(AmbientSpawnNode node)
	{
		bool result = false;
		int key = node.NodeId;
		AssetSpawnerEntry entry;
		if (_spawnEntries.TryGetValue(key, out entry))
		{
			result = (entry.state == AssetSpawnerEntryState.Character);
		}
		return result;
	}

	public bool NodeHasSpecificCharacter(AmbientSpawnNode node, String protoId)
	{
		bool result = false;
		int key = node.NodeId;
		AssetSpawnerEntry entry;
		if (_spawnEntries.TryGetValue(key, out entry))
		{
			result = (entry.state == AssetSpawnerEntryState.Character &&
						entry.protoId == protoId);
		}
		return result;
	}

	public void Spawn(AssetManager assetManager, Profile profile, string protoId,
		AmbientSpawnNode spawnNode, Action<GameObject> onLoadedCallback = null )
	{
		// Throws if the profile does not own protoId, since characterInst is dereferenced without
		// a null check.
		CharacterInstance characterInst = CharacterManager.GetCharacterByProtoId(protoId, profile.CharacterManager.OwnedCharacters);
		CharacterPrototype characterProto = characterInst.GetPrototype();
		Spawn(assetManager, characterInst, characterProto, spawnNode, onLoadedCallback);
	}

	public bool Spawn(AssetManager assetManager, CharacterInstance instance, CharacterPrototype proto,
		AmbientSpawnNode spawnNode, Action<GameObject> onLoadedCallback = null)
	{
		string assetName = GetCharacterAsset(instance, proto);
		return Spawn(assetManager, proto.ProtoID, assetName, spawnNode, onLoadedCallback);
	}

	public void SpawnDefault(AmbientSpawnNode spawnNode,
		Action<GameObject> onLoadedCallback = null )
	{
		int key = spawnNode.NodeId;
		AssetSpawnerEntry entry = null;

		// If a Spawner doesn't already exist for this node, create it ( empty placeholder )
		if (_spawnEntries.TryGetValue(key, out entry) == false)
		{
			entry = new AssetSpawnerEntry();
			_spawnEntries.Add(key, entry);
		}

		// Check that our content request is unique
		// If the characterId, assetName is the same, do nothing ( it's already loaded )
		if (entry.protoId == Files.blankCharacterPrefab)
		{
			return;
		}

		LoggingManager.Log("Spawning " + Files.blankCharacterPrefab + ":" + Files.blankCharacterPrefab + " into spawn node " + spawnNode.name + ":" + spawnNode.NodeId + " ( already loaded " + entry.protoId + ")");

		entry.protoId = Files.blankCharacterPrefab;
		entry.spawnNode = spawnNode;
		entry.mod++;

		// Clear any existing AssetSpawnerEntryState.Character
		{
			// Dispose existing prefab handle if it exists
			if (entry.prefab != null)
			{
				entry.prefab.Release();
				entry.prefab = null;
			}
			// Stop coroutines
			if (entry.spawnCoroutine != null)
			{
				StopCoroutine(entry.spawnCoroutine);
				entry.spawnCoroutine = null;
			}
			// Destroy any pre-existing instance task
			if (entry.instance != null)
			{
				GameObject.Destroy(entry.instance);
				entry.instance = null;
			}
		}
		if (onLoadedCallback != null)
			onLoadedCallback(entry.instance);
	}

	public void TransferNodeId(int fromNodeId, int toNodeId)
	{
		// Throws KeyNotFoundException if fromNodeId has no entry; any entry already at toNodeId is
		// replaced without being released.
		_spawnEntries[toNodeId] = _spawnEntries[fromNodeId];
		_spawnEntries.Remove(fromNodeId);
	}

	// Loads, then creates, the character into the scene graph at the designated spawn node
	public bool Spawn(AssetManager assetManager, string protoId, string assetName,
		AmbientSpawnNode spawnNode, Action<GameObject> onLoadedCallback = null )
	{
		int key = spawnNode.NodeId;
		AssetSpawnerEntry entry = null;

		// If a Spawner doesn't already exist for this node, create it ( empty placeholder )
		if (_spawnEntries.TryGetValue(key, out entry) == false)
		{
			entry = new AssetSpawnerEntry();
			_spawnEntries.Add(key, entry);
		}

		// Check that our content request is unique
		// If the characterId, assetName is the same, do nothing ( it's already loaded )
		if (entry.protoId == protoId)
		{
			return false;
		}

		LoggingManager.Log("Spawning " + protoId + ":" + assetName + " into spawn node " + spawnNode.name + ":" + spawnNode.NodeId + " ( already loaded " + entry.protoId + ")");

		// Configure this entry to describe the incoming content
		entry.protoId = protoId;
		entry.spawnNode = spawnNode;
		entry.loadingState = AssetSpawnwerEntryLoadingState.Loading;
		entry.mod++;
		// Captured for the load callback to compare against the entry's mod once the asset
		// arrives.
		int currentMod = entry.mod;

		// Clear any existing AssetSpawnerEntryState.Character
		if (entry.instance != null && entry.state == AssetSpawnerEntryState.Character)
		{
			// Destroy any pre-existing instance task
			GameObject.Destroy(entry.instance);
			entry.instance = null;
			// Dispose existing prefab handle if it exists
			if (entry.prefab != null)
			{
				entry.prefab.Release();
				entry.prefab = null;
			}
		}
		// Stop loading coroutine if it exists already ( another operation is in flight )
		if (entry.spawnCoroutine != null)
		{
			StopCoroutine(entry.spawnCoroutine);
			entry.spawnCoroutine = null;
		}
		// Create loading VFX
		if (string.IsNullOrEmpty(protoId) == false)
		{
			CreateLoadingVFX(entry, spawnNode.transform);
			entry.state = AssetSpawnerEntryState.LoadingIcon;
		}

		assetManager.LoadAssetAsync<GameObject>( assetName, 
			delegate(AssetHandle<GameObject> handle, object param)
			{
				AssetSpawnerEntry currentEntry = null;
				// Due to the flaky nature of unity never releasing memory consistently, this done callback can still nullify our object
				// Here we'll make sure the calling object is real, and release our handle in that event
				// In theory the async request will deadlock here since unity destroyed our handle request, but we'll still be able to stall / release
				// any resources any future request it has.
				if (this == null)
				{
					handle.Release();
					return;
				}
				// scene_transition
				if (_spawnEntries == null)
				{
					return;
				}
				// Find the entry and verify the new request matches its spawn + mod	( mod is to ensure the request matches the modification number )
				if (_spawnEntries.TryGetValue(key, out currentEntry) &&
					currentEntry.protoId == protoId &&
					currentEntry.spawnNode != null && 
					currentEntry.spawnNode.NodeId == key &&
					currentEntry.mod == currentMod)
				{
					// Stop loading coroutine if it exists already ( another operation is in flight )
					if (currentEntry.spawnCoroutine != null)
					{
						StopCoroutine(currentEntry.spawnCoroutine);
						currentEntry.spawnCoroutine = null;
					}

          RalveRen app = RalveRen.Instance;
          if(app != null){
				CharacterInstance instance = app.GetProfile().CharacterManager.OwnedCharacters.Find(x => x.ProtoID == currentEntry.protoId);
        int rank = 0;
				if (instance != null)
					rank = instance.GetRank();

				Vector3 scaleValue = Vector3.one;
				if (instance != null)
					scaleValue = Vector3.one* instance.ViewEntry.ModelScale;

				// This uses the outer entry, which is the same object as currentEntry because the
				// lookup is by the same key.
				entry.spawnCoroutine = InstantiateCR(currentEntry, rank, scaleValue, onLoadedCallback, handle);
				StartCoroutine(entry.spawnCoroutine);
          }
          }
				else
				{
					handle.Release();
				}
			} );
		return true;
	}

	private IEnumerator InstantiateCR(AssetSpawnerEntry e, int rank, Vector3 scaleValue, Action<GameObject> onCompleteCallback, AssetHandle<GameObject> newHandle )
	{
		// Waits one frame, so a pending spinner action from the deferred Update list runs before
		// the spinner is replaced.
		yield return null;

    RalveRen app = RalveRen.Instance;
    if(app == null){
      yield break;
    }

		if (e.instance != null && e.state == AssetSpawnerEntryState.LoadingIcon)
		{
			// The spinner is removed with a 0.3 s delay, and its particles stop at once, so it
			// overlaps briefly with the incoming character.
			DelayDestroy(e.instance, 0.3f);
			e.instance = null;
		}

		if (e.prefab != null)
		{
			e.prefab.Release();
			e.prefab = null;
		}
		// Keeps a clone of the handle and releases the one passed to the load callback.
		e.prefab = newHandle.Clone();
		newHandle.Release();

		e.state = AssetSpawnerEntryState.Character;

		DebugUtils.Assert(this.gameObject != null, "InstantiateCR: GameObject is gone!");
		DebugUtils.Assert(e != null, "InstantiateCR: AssetSpawnerEntry is gone!");
		DebugUtils.Assert(e.prefab != null, "InstantiateCR: Handle is gone!");
		DebugUtils.Assert(e.prefab.asset != null, "InstantiateCR: Handle asset is gone!");
		DebugUtils.Assert(e.spawnNode != null, "InstantiateCR: AmbientSpawnNode is gone!");

		// Using the finished prefab, instantiate a new version in the scene graph
		e.instance = CreateInstance(e.prefab.asset, e.spawnNode);
		// Puts the whole hierarchy on the spawner's layer so the model is drawn by the same
		// camera.
		NGUITools.SetLayer(e.instance, this.gameObject.layer);

		// Add a CharacterRank script
		CharacterRank rankScript = e.instance.GetComponentInChildren<CharacterRank>();
		if (rankScript == null)
		{
			rankScript = e.instance.AddComponent<CharacterRank>();
		}
		if (rankScript != null)
		{
			rankScript.SetupRank(rank);
		}

		// Start with the characters idle state
		CharacterAnimationController anim = e.instance.AddComponent<CharacterAnimationController>();
		anim.Load();
		if (anim.anim != null)
		{
			// load provided and dynamic states
			var loader = app.GetDynamicAnimationLoader();
			var manager = app.GetAnimationStatesByContextManager();
			bool waitingOnAnimator = true;
			System.Action onComplete = () => { waitingOnAnimator = false; };
			loader.LoadAnimationStates(manager.GetStatesFor(CharacterSpawnerAnimationContext), anim.anim, onComplete);

			// The coroutine waits each frame until the animation loader calls back; if onComplete
			// is never called, this loop never ends.
			while (waitingOnAnimator)
				yield return null;
		}

		// Position prefab at scene graph
		e.instance.transform.localPosition = Vector3.zero;
		e.instance.transform.localRotation = Quaternion.identity;
		e.instance.transform.localScale = Vector3.one;
		// The pose is forced only after the animation states have loaded.
		anim.ForceAction(e.spawnNode.initialAnimation);

		AddSupportedShadows(e.instance);

		e.loadingState = AssetSpawnwerEntryLoadingState.Idle;

		// Model scale is applied last, after the transform was reset to identity above.
		e.instance.transform.localScale = scaleValue;

		if (onCompleteCallback != null)
		{
			onCompleteCallback(e.instance);
		}

		e.spawnCoroutine = null;
	}

	private void AddSupportedShadows(GameObject o)
	{
		// Shadows
		QualitySettingsManager mgr = RalveRen.Instance.GetQualitySettingsManager();
		int shadowType = 0;
		// Shadow types 1 to 3 pick the component added; any other value, or a missing setting,
		// adds no shadow.
		var shadowsPresent = mgr.GetExtra("Shadows", out shadowType);
		if (shadowsPresent)
		{
			switch (shadowType)
			{
				case 1:
					BlobShadow blob = o.AddComponent<BlobShadow>();
					blob.Setup();
					break;
				case 2:
					SphereShadow sph = o.AddComponent<SphereShadow>();
					sph.SetupSphereOccluders();
					break;
				case 3:
					ShadowSlot sh = o.AddComponent<ShadowSlot>();
					sh.SetupShadowSlot();
					break;
				default:
					break;
			}
		}
	}

	private void DelayDestroy(GameObject o, float delay = 2.0f)
	{
		// Don't continue VFX, if any, until pooled for later reuse.
		ParticleSystem particles = o.GetComponentInChildren<ParticleSystem>();
		if (particles != null)
		{
			particles.Stop(true);
		}
		GameObject.Destroy(o, delay);
	}

	public void Despawn(AmbientSpawnNode node)
	{
		int key = node.NodeId;
		AssetSpawnerEntry entry;
		if (_spawnEntries.TryGetValue(key, out entry))
		{
			if (entry.prefab != null)
			{
				entry.prefab.Release();
				entry.prefab = null;
			}
			if (entry.spawnCoroutine != null)
			{
				StopCoroutine(entry.spawnCoroutine);
				entry.spawnCoroutine = null;
			}
			if (entry.instance != null)
			{
				GameObject.Destroy(entry.instance);
				entry.instance = null;
			}
			// The entry stays in the dictionary with a null protoId, so a later Spawn for any
			// protoId loads again.
			entry.protoId = null;
			entry.state = AssetSpawnerEntryState.LoadingIcon;
		}
	}

	private GameObject CreateInstance(GameObject prefab, AmbientSpawnNode node)
	{
		GameObject gameObject = GameObject.Instantiate(prefab) as GameObject;
		Transform transform = gameObject.transform;
		transform.parent = node.transform;
		// Parked far off-screen until InstantiateCR resets localPosition once animations are
		// loaded, so no unposed model appears.
		transform.localPosition = Vector3.one * 10000.0f;
		return gameObject;
	}

	public AssetSpawnerEntry CreateSpinner(AmbientSpawnNode node)
	{
		AssetSpawnerEntry entry = null;
		// If a Spawner doesn't already exist for this node, create it
		if (_spawnEntries.TryGetValue(node.NodeId, out entry) == false)
		{
			entry = new AssetSpawnerEntry();
			_spawnEntries.Add(node.NodeId, entry);
		}

		// Any existing instance is overwritten without being destroyed.
		entry.instance = GameObject.Instantiate(EmptySlotPrefab) as GameObject;
		Transform transform = entry.instance.transform;
		transform.parent = node.gameObject.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		return entry;
	}

	private void CreateLoadingVFX(AssetSpawnerEntry entry, Transform parent)
	{
		/*
		The inline function must only use values declared outside. Do not use outside variables unless causing
		variables to be destroyed within their original scope.
		*/
		_defaultSpinnerLoadActions.Add(()=> { 
		// The check runs when the deferred action fires, so if the character finished first, the
		// spinner is not created.
		if (entry.state == AssetSpawnerEntryState.LoadingIcon)
		{
			if (entry.instance != null)
			{
				DelayDestroy(entry.instance, 2.0f);
				entry.instance = null;
			}
			if (entry.prefab != null)
			{
				entry.prefab.Release();
				entry.prefab = null;
			}

			entry.instance = GameObject.Instantiate(LoadingPrefab) as GameObject;
			Transform transform = entry.instance.transform;
			transform.parent = parent;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}
		} );
	}

	private string GetCharacterAsset(CharacterInstance character, CharacterPrototype proto)
	{
		// If we don't have a character, c'est la vie . . .
		string result = null;
		if (character != null)
			result = character.ViewEntry.ModelPrefabAsset;
		else
		{
			// With no owned character but a prototype, no asset name is given; the blank prefab is
			// used only when both are null.
			if (proto != null)
				return null;
							
			result = Files.blankCharacterPrefab;
		}
		return result;
	}
}
