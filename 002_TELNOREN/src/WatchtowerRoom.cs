using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnNodePairing
{
	public string SpawnNodeLocator;
	public AmbientSpawnNode Node;
}

/// <summary>
/// Subclass this in order to configure different parameters for
/// different rooms in the watchtower, such as specific node locations,
/// specific lights to have changed, and so on.
/// The source path for the prefab that demarcates the boundary of the
/// area you can click to open this room is specified in the WatchtowerState.
/// </summary>
abstract public class WatchtowerRoom : MonoBehaviour, IEventListener
{
    // Sentinel values for rooms that are not yet implemented or have no level requirement
    public static readonly int ROOM_NOT_YET_IMPLEMENTED = -1;
    /// <summary>
    /// Level 0 means any player level satisfies the check in PlayerMeetsRoomRequirements.
    /// </summary>
    public static readonly int ROOM_HAS_NO_LEVEL_REQUIREMENT = 0;

	/// Identifies this room for unlock data and ambient characters.
	public string roomName;
    /// The watchtower camera will focus on this unique node.
    public CombatCameraNode cameraNode;

    /// This array contains any characters that should spawn in the room,
    /// but are not part of the proposed superteam yet.  These are ambient
    /// watchtower characters.
    public SpawnNodePairing[] ambientCharacterSpawnNodes;

    /// Keep track of some VFX onbjects required for the room (or empty array if none are needed)
    public GameObject[] toggleableVFX;

    /// Room label text loc key
    public string roomLabelLocKey;

    /// Popup layout if trying to access a locked room
    public string lockedTitleLocKey;
    public string lockedBodyLocKey;

    private bool _isEntered;
    protected WatchtowerState _state;
	private BoxCollider _collider;
    protected RalveRen _app;
    protected CharacterSpawner _spawner;

    abstract protected IEnumerator RoomEnterCoroutine(object param);

    // Setup is called when the watchtower is first loaded;
    // once it has been set up, room-specific actions can take place
    // in OnEnter, which is called when we enter the room; or in
    // OnExit, which is called when we exit the room.
    public virtual void Setup(RalveRen app, CharacterSpawner spawner)
    {
        _app = app;
        _spawner = spawner;
        // Null when the current state is not a WatchtowerState.
        _state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;

        // Match nodes with ambient character spawn nodes
        var allSpawnNodes = GameObject.FindObjectsOfType<AmbientSpawnNode>();
        // The last node whose locator matches wins; pairings with no match keep a null Node.
        for (int pairingIndex = 0; pairingIndex < ambientCharacterSpawnNodes.Length; pairingIndex++) {
            SpawnNodePairing nodePairing = ambientCharacterSpawnNodes[pairingIndex];
            for (int nodeIndex = 0; nodeIndex < allSpawnNodes.Length; nodeIndex++) {
                AmbientSpawnNode node = allSpawnNodes[nodeIndex];
                if (nodePairing.SpawnNodeLocator == node.NodeLocator) {
                    nodePairing.Node = node;
                }
            }
        }

        // Turn off vfx by default
        ToggleVFX(false);

        // Spawn our ambient characters
        SpawnAmbientCharacters();

        OnSetup();
		// Registered last, so ProfileLoaded handling never runs before setup has finished.
		_app.GetEventManager().AddListener(this, Profile.ProfileLoadedEventName);
    }

    protected virtual void OnSetup()
    {
        // Subclass and implement if desired
    }

    /// <summary>
    /// ComingSoon is returned when there is no app or profile, or the level requirement is -1.
    /// </summary>
    public virtual RequirementState PlayerMeetsRoomRequirements()
    {
        RequirementState state = RequirementState.ComingSoon;

        int playerLevelRequired = PlayerLevelRequirement();
        List<Currency> costRequired = (_app != null) ? CostRequirement() : null;
        if (_app != null)
        {
            Profile profile = _app.GetProfile();
            if (profile != null && playerLevelRequired != WatchtowerRoom.ROOM_NOT_YET_IMPLEMENTED)
            {
                ProfileData profileData = profile.ProfileData;
                if (profileData != null)
                {
					// A null ProfileData leaves ComingSoon, and the cost check below can still
					// turn it to Met or Unmet.
					state = (profileData.Level >= playerLevelRequired) ? RequirementState.Met : RequirementState.Unmet;
                }
				// Cost is only checked once the level passes; an Unmet level is never overridden
				// by affordable currency.
				if (state != RequirementState.Unmet && profile != null && costRequired != null)
				{
					state = profile.HasEnoughCurrencies(costRequired) ? RequirementState.Met : RequirementState.Unmet;
				}
            }
        }
        return state;
    }

    /// <summary>
    /// Falls back to 0, no level needed, whenever unlock data is missing, with a warning logged.
    /// </summary>
    public virtual int PlayerLevelRequirement()
    {
		int levelUnlock = WatchtowerRoom.ROOM_HAS_NO_LEVEL_REQUIREMENT;

		if (_app != null)
		{
			UnlockableObjectsData unlockableObjects = _app.GetProgressionDataManager().UnlockableObjectsData;

			if (unlockableObjects != null)
			{
				UnlockableObjectsData.UnlockableObjectEntry unlockInfo =
					unlockableObjects.GetUnlockInfo(roomName);

				DebugUtils.Assert(unlockInfo != null,
					"WatchtowerRoom.PlayerLevelRequirement: There is no unlock information for object '" + roomName + "'");

				if (unlockInfo != null)
				{
					levelUnlock = unlockInfo.UnlockLevel;
				}
				else
				{
					LoggingManager.LogWarning("WatchtowerRoom.PlayerLevelRequirement: unlockInfo is null!");
				}
			}
			else
			{
				LoggingManager.LogWarning("WatchtowerRoom.PlayerLevelRequirement: UnlockableObjectsData is null!");
			}
		}
		else
		{
			LoggingManager.LogWarning("WatchtowerRoom.PlayerLevelRequirement: _app is null!");
		}

		return levelUnlock;
    }

	/// <summary>
	/// Returns null when the unlock entry has no cost string, meaning the room is free.
	/// </summary>
	public virtual List<Currency> CostRequirement()
	{
		DebugUtils.Assert(_app != null, "WatchtowerRoom.CostRequirement: _app is null");
		DebugUtils.Assert(_app.GetProgressionDataManager() != null, "WatchtowerRoom.CostRequirement: _app.GetProgressionDataManager() is null");

		UnlockableObjectsData unlockableObjects = _app.GetProgressionDataManager().UnlockableObjectsData;

		DebugUtils.Assert(unlockableObjects != null, "WatchtowerRoom.CostRequirement: unlockableObjectsData is null");

		UnlockableObjectsData.UnlockableObjectEntry unlockInfo =
			unlockableObjects.GetUnlockInfo(roomName);

		DebugUtils.Assert(unlockInfo != null,
			"WatchtowerRoom.CostRequirement: There is no unlock information for object '" + roomName + "'");

		List<Currency> costList = null;
		if (unlockInfo != null)
		{
			string costValue = unlockInfo.Cost;

			if (!string.IsNullOrEmpty(costValue))
			{
				CostManager costManager = _app.GetCostManager();

				DebugUtils.Assert(costManager != null, "WatchtowerRoom.CostRequirement: costManager is null");

				costList = new List<Currency>();
				costManager.GetCost(costValue, costList);
			}
		}
		return costList;
	}

    public virtual bool IsActivated()
    {
        // Unity's overloaded equality makes this false for a destroyed component, not only a null
        // reference.
        if (this != null && _app != null)
        {
            Profile profile = _app.GetProfile();
            if (profile != null)
            {
                ProfileData profileData = profile.ProfileData;
                if (profileData != null)
                {
                    return profileData.IsRoomUnlocked(roomName);
                }
            }
        }
        return false;
    }
    protected void SpawnAmbientCharacters()
    {
        if (ambientCharacterSpawnNodes != null && ambientCharacterSpawnNodes.Length > 0)
        {
            // Asks for at most one character per spawn node, so index i stays within
            // ambientCharacterSpawnNodes.
            List<CharacterInstance> ambientCharacters = _app.GetWatchtowerRoomManager()
                .GetCharacterInstancesForRoom(roomName, ambientCharacterSpawnNodes.Length);
            for (int i = 0, count = ambientCharacters.Count; i < count; ++i)
            {
                CharacterInstance character = ambientCharacters[i];
                _spawner.Spawn(_app.GetAssetManager(), character, character.GetPrototype(),
                               ambientCharacterSpawnNodes[i].Node);
            }
        }
    }
    
	// Teardown is called when this room is unloaded.  Generally, cleanup should take place in
	// OnTeardown, which is called  immediately before you are unloaded.
    public void Teardown()
    {
		if (_app != null && _app.GetEventManager() != null)
		{
			// Detached before the references are cleared below, since the detach needs _app.
			_app.GetEventManager().DetachListener(this, Profile.ProfileLoadedEventName);
		}
        DespawnAmbientCharacters();
        OnTeardown();
        // Cleared after OnTeardown so subclasses can still use the app and spawner there.
        _app = null;
        _spawner = null;
        _state = null;
    }

    protected void DespawnAmbientCharacters()
    {
        if (ambientCharacterSpawnNodes != null && ambientCharacterSpawnNodes.Length > 0)
        {
            foreach (SpawnNodePairing ambientSpawnNode in ambientCharacterSpawnNodes)
            {
                _spawner.Despawn(ambientSpawnNode.Node);
            }
        }
    }

	protected virtual void OnTeardown()
	{
		// Subclass and implement if desired
	}

	public IEnumerator RoomEntered(object param) {
        // Entry counts as done only after the subclass coroutine finishes, then OnRoomEntered runs
        // and IsEntered turns true.
        yield return _app.CoroutineRunner.StartCoroutine(RoomEnterCoroutine(param));
		OnRoomEntered();
		_isEntered = true;
    }

    public bool IsEntered {
        get { return _isEntered; }
    }

	public void RoomExited(WatchtowerRoom nextRoom = null) {
		// Cleared before the subclass hook so IsEntered is already false during OnRoomExited.
		_isEntered = false;
		OnRoomExited(nextRoom);
    }

	protected virtual void OnRoomEntered() {
		// Subclass and implement if desired.
	}
	
	protected virtual void OnRoomExited(WatchtowerRoom nextRoom) {
		// Subclass and implement if desired.
	}

    public virtual void OnWatchtowerOpenExtraAction(System.Action completionCallback)
    {
        // The default just calls the callback at once; overrides must call it exactly once
        // themselves.
        completionCallback();
        // Subclass and implement
    }

    public virtual bool SubclassHandleEvent(IEvent e) { return false; }
    public bool HandleEvent(IEvent e) 
    {
        if ( e.GetName().Equals(Profile.ProfileLoadedEventName) ) {
            ToggleVFX(IsActivated());
        }
        
        return SubclassHandleEvent(e); 
    }


    // Toggle off/on VFX for the current room based on whether or not we have unlocked the room
    private void ToggleVFX(bool active)
    {
        // Throws if toggleableVFX is null; it must be an empty array when there are no effects.
        if ( toggleableVFX.Length > 0 ) {
            for (int i = 0; i < toggleableVFX.Length; i++) {
                GameObject toggleable = toggleableVFX[i];
                if ( toggleable != null ) {
                    if (active) {
                        toggleable.gameObject.SetActive(true);
                        ParticleSystem[] particles = toggleable.GetComponentsInChildren<ParticleSystem>();
                        for (int x = 0; x < particles.Length; x++) {
                            particles[x].gameObject.SetActive(true);
                            particles[x].Play();
                        }
                    } else {
                        toggleable.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    public void OnClick()
    {
        if (IsActivated())
        {
            DoClick();
        } 
        else 
        {
            // attempt to unlock this room instead
            RequirementState requirementState = PlayerMeetsRoomRequirements();
			// Read once here and passed to the unlock so the charged cost matches the one checked.
			List<Currency> costRequired = (_app != null) ? CostRequirement() : null;

			if (requirementState == RequirementState.Unmet)
			{
				LocalizationManager lm = _app.GetLocalizationManager();
				string requirement = PlayerLevelRequirement().ToString();
				Helpers.QueueBasicPopup(lm.T(lockedTitleLocKey), lm.T(lockedBodyLocKey, "level", requirement),
												 lm.T("tf_okay"));
			}
			else if (requirementState == RequirementState.Met)
			{
				// The callback can arrive after Teardown, hence the _app null check inside.
				_app.GetProfile().UnlockWatchtowerRoom(roomName, costRequired, (v) => {
					if (_app != null)
					{
						if (!String.IsNullOrEmpty(_app.GetGlobalConfig().watchtowerRoomUnlockVFX))
						{
							_app.GetAssetManager().LoadAssetAsync<GameObject>(
								_app.GetGlobalConfig().watchtowerRoomUnlockVFX,
								(o, p) => {
                                    if ( o != null && o.asset != null ) {
                                        GameObject vfxObj = GameObject.Instantiate(o.asset);
                                        if ( vfxObj != null ) {
									        VFXBase vfxObjInfo = vfxObj.GetComponentInChildren<VFXBase>();
									        if (vfxObjInfo != null)
									        {
										        vfxObjInfo.SetAttactmentPoints(this.transform, null);
										        vfxObjInfo.StartEffect();
									        }
									        else
									        {
										        LoggingManager.LogWarning("WatchtowerRoom.OnClick : vfxObj has no component " +
											        "VFXBase!");
									        }
                                        } else {
										    LoggingManager.LogWarning("WatchtowerRoom.OnClick : Unable to instantiate " +
											    "GameObject from o.asset!");
                                        }
                                    } else {
										LoggingManager.LogWarning("WatchtowerRoom.OnClick : Object o or o.asset from " +
											"LoadAssetAsync is null!");
                                    }
								},
								null
							);
						}
						else
						{
							LoggingManager.LogWarning("WatchtowerRoom.OnClick : watchtowerRoomUnlockVFX name is null!");
						}

						WatchtowerState state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
						if (state != null)
						{
							// Labels are rebuilt so this room drops its lock now that it is
							// unlocked.
							state.CreateRoomLabels();
						}
						_app.GetEventManager().QueueEvent(new ObjectEvent(
							UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.RoomUnlock.ToString()));

						OnUnlocked();
					}
					else
					{
						LoggingManager.LogWarning("WatchtowerRoom.OnClick : _app is null on UnlockWatchtowerRoom " +
							"callback!");
					}
				}
				, null);
			}
        }
    }

    virtual public void OnUnlocked()
    {
        // To be implemented by children
    }

    virtual public void DoClick()
    {
        // To be implemented by children
    }

	public enum RequirementState
	{
		Met,
		Unmet,
		ComingSoon
	}	

    /// <summary>
    /// Needs a child named PickNode; rooms without one show neither label nor lock.
    /// </summary>
    public virtual void ShowLabel()
    {
        Transform attachNode = this.transform.FindChild("PickNode");
        if (attachNode != null)
        {
            RequirementState roomState = PlayerMeetsRoomRequirements();
            // Show the name of the room if we can access it
            if (roomState == RequirementState.Met || roomState == RequirementState.ComingSoon)
            {
                _app.GetWatchtowerController().ShowLabel(attachNode.transform, roomLabelLocKey);
            }

            // Show a lock if we haven't unlocked this room yet
            bool activated = IsActivated();
            if (!activated) 
            {
                if (roomState == RequirementState.Met || roomState == RequirementState.Unmet)
                {
                    _app.GetWatchtowerController().ShowLock(attachNode.transform, PlayerMeetsRoomRequirements());
                }
            }
        }
    }
}
