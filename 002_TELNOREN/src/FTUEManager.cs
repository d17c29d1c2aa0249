using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// FTUE Manager governs the FTUE steps in the game
/// and reacts to game events accordingly.
/// </summary>
public class FTUEManager : IEventListener
{
	/// <summary>
	/// PlayerPrefs key that holds the last seen flag whose save may need to be sent again. An empty
	/// value means nothing is pending.
	/// </summary>
	public const string ResendFTUEFlag = "ResendFlagForFTUE";

    RalveRen _app;
    List<FTUEStep> _allSteps;
    List<FTUEStep> _activeSteps;

	public static readonly string FTUEMissionProtoID = "proto_scripted_storymission_v16_c1_ch1_b4_normal";
	public static readonly string FTUESecondBattleId = "proto_scripted_battle_campaign1_chapter1_normal_story2";
	public static readonly string FTUEThirdBattleId = "proto_scripted_battle_campaign1_chapter1_normal_story3";

    public static readonly string TriggerFTUEEventName = "TriggerFTUEEvent";

    public FTUEManager()
    {
        IsLoaded = false;
    }

    public bool IsLoaded
    {
        get;
        private set;
    }

    public void Setup(RalveRen app)
    {
        _app = app;

        _allSteps = new List<FTUEStep>();
        _activeSteps = new List<FTUEStep>();

        _app.GetEventManager().AddListener(this, TriggerFTUEEventName);
    }

    public void Teardown()
    {
        _allSteps.Clear();
        _allSteps = null;

        _app.GetEventManager().DetachListener(this, TriggerFTUEEventName);

        _app = null;
    }

    public bool ReloadData()
    {
        bool loadStarted = true;

        // Load the FTUE file async
        _app.GetDataManager().LoadAssetAsync<TextAsset>(Files.ftueFile, OnFTUEFileLoaded, null);

        return loadStarted;
    }

    // Called when the FTUE file is loaded
    void OnFTUEFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
    {
        Json.Value objData = Json.Factory.Null;
        try
        {
            objData = Json.Parser.Parse(assetHandle.asset.text);
        }
        catch (Exception e)
        {
            Debug.LogError("Unable to load FTUE file: " + e.Message);
        }

        if (!objData.IsNull)
        {
            ParseData(objData);
            IsLoaded = true;
        }

        assetHandle.Release();
    }

    /// <summary>
    /// Replaces all top-level steps. Capacity is set to the array size to avoid repeated growth.
    /// </summary>
    void ParseData(Json.Value data)
    {
        _allSteps.Clear();
        _allSteps.Capacity = data.Size;
        data.ForeachArray((int index, Json.Value v) =>
        {
            _allSteps.Add(FTUEStepFactory.CreateStep(v));
        });
    }

    /// <summary>
    /// Check to see if this user has finished the FTUE.
    /// </summary>
    /// <returns></returns>
    public bool IsFTUEComplete()
    {

        bool isFTUEComplete = false;
        if (_app != null && _app.GetProfile() != null && _app.GetProfile().ProfileData != null)
        {
            isFTUEComplete = _app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEEnd);
        }
        return isFTUEComplete;
    }

    /// <summary>
    /// Check to see if this user is in the Batman FTUE.
    /// </summary>
    /// <returns></returns>
    public bool IsInBatmanFTUE()
    {
        bool isInBatmanFTUE = false;
        if (_app != null && _app.GetProfile() != null && _app.GetProfile().ProfileData != null)
        {
            if (_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEEnd))
            {
                isInBatmanFTUE = !_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.UnlockFourthCharacter);
            }
        }
        return isInBatmanFTUE;
    }

    /// <summary>
    /// Check to see if this user is in the FTUEExtra
    /// </summary>
    /// <returns></returns>
    public bool IsInFTUEExtra()
    {
        bool isInFTUEExtra = false;
        if (_app != null && _app.GetProfile() != null && _app.GetProfile().ProfileData != null)
        {
            if (_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEExtraBaneStarted))
            {
                isInFTUEExtra = !_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd);
            }
        }
        return isInFTUEExtra;
    }

    /// <summary>
    /// Check whether to show the alliance FTUE
    /// </summary>
    /// <returns></returns>
    public bool IsInFTUEAlliance()
    {
        bool showAllianceFTUE = false;
        if (_app != null)
        {
            bool meetAllianceLevelRequirement = false;
            ProfileData profile = _app.GetProfile().ProfileData;
            AllianceConfigManager allianceConfigManager = _app.GetAllianceConfigManager();
            GlobalConfigManager globalConfigManager = _app.GetGlobalConfig();

            if (profile != null && allianceConfigManager != null && globalConfigManager != null)
            {
                meetAllianceLevelRequirement = profile.Level >= allianceConfigManager.allianceCreationMinimumLevelReq;
                showAllianceFTUE = _app.GetGlobalConfig().enableFTUE && meetAllianceLevelRequirement && !profile.HasSeen(FTUESeenFlags.FTUEExtraAllianceSocial);
            }
        }
        return showAllianceFTUE;
    }

    /// <summary>
    /// Check whether to show the FTUE to explain Red Alerts
    /// </summary>
    /// <returns>Whether to show Red Alert FTUE</returns>
    public bool IsInFTUERedAlerts()
    {
        bool showRedAlertsFTUE = false;
        if (_app != null)
        {
            ProfileData profile = _app.GetProfile().ProfileData;
            WatchtowerState watchtowerState = BaseRoomUIController.GetWatchtowerState();

            if (profile != null && watchtowerState != null)
            {
                SurvivalModeWatchtowerRoom redAlertRoom = watchtowerState.GetRoom(SurvivalModeWatchtowerRoom.RoomName) as SurvivalModeWatchtowerRoom;
                GlobalConfigManager globalConfigManager = _app.GetGlobalConfig();

                if (redAlertRoom != null && globalConfigManager != null)
                {
                    // The RequirementState check is done only when the room and config exist.
                    bool meetRedAlertLvlRequirements = redAlertRoom != null ? redAlertRoom.PlayerMeetsRoomRequirements() == WatchtowerRoom.RequirementState.Met : false;

                    // check the profileData to see if the player has already unlocked red alerts and to see if they have already seen the FTUE

                    bool roomUnlocked = !_app.GetProfile().ProfileData.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName);
                    bool seenFTUE = !_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUExtraRedAlerts);
                    bool showForRoomNotUnlocked = roomUnlocked || seenFTUE;
                    
                    showRedAlertsFTUE = globalConfigManager.enableFTUE && meetRedAlertLvlRequirements && (showForRoomNotUnlocked);
                }
            }
        }

        return showRedAlertsFTUE;
    }
    
    public bool IsInPostFTUEStepsAfterFTUEEndFlag()
    {
        bool isInPostFTUESteps;
        isInPostFTUESteps = IsInBatmanFTUE() || IsInFTUEExtra() || IsInFTUEAlliance() || IsInFTUERedAlerts();
        return isInPostFTUESteps;
    }

    /// <summary>
    /// Returns whether the store FTUE has been seen
    /// </summary>
    /// <returns>Whether the store FTUE has been seen.</returns>
    public bool IsStoreFTUEComplete()
    {
        bool isStoreFTUEComplete = false;

        if (_app != null && _app.GetProfile() != null && _app.GetProfile().ProfileData != null)
        {
            isStoreFTUEComplete = _app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEStore);
        }

        return isStoreFTUEComplete;
    }

    /// <summary>
    /// Check to see if FTUE is showing
    /// </summary>
    /// <returns></returns>
    public bool IsFTUEShowing()
    {
        // True only while some FTUE phase is active and a UI highlight is currently shown.
        return (!IsFTUEComplete() || IsInFTUEExtra() || IsInBatmanFTUE() || IsInFTUEAlliance() || IsInFTUERedAlerts()) && IsOn();
    }

    /// <summary>
    /// Runs the first active step. Its completion removes it and runs the next one, so steps that
    /// finish at once run the whole queue recursively in one call.
    /// </summary>
    public void TriggerNextStep(object param)
    {
        if (_activeSteps.Count > 0)
        {
            FTUEStep activeStep = _activeSteps[0];
            activeStep.PerformStep(_app, param, () =>
            {
                // step successful - remove from the list and proceed
                _activeSteps.RemoveAt(0);
                TriggerNextStep(param);
            });
        }
    }

    /// <summary>
    /// Fired whenever a new step in the flow is reached to see if we need to start the FTUE
    /// </summary>
    /// <param name="trigger">The trigger that was fired for this event</param>
    /// <param name="param">General param to check for efficiency purposes</param>
    /// <returns>true if the FTUE was triggered</returns>
    public bool TriggerEvent(string trigger, object param = null)
    {   
        // Start the FTUE
        bool triggered = false;

        // Without a profile, nothing is triggered.
        if ((_app == null) || (_app.GetProfile() == null))
            return triggered;

        ProfileData profileData = _app.GetProfile().ProfileData;
        if ((profileData == null))
            return triggered;

        if (_app.GetGlobalConfig().enableFTUE)
        {
            // nothing active, start the FTUE
            bool wasEmpty = (_activeSteps.Count == 0);

            // find the next steps that should be targetted by this trigger
            FilterStepsByTrigger(profileData, trigger, _allSteps, _activeSteps, param);

            // New matches are only added to the queue while a chain is already running. A chain is
            // started only when the queue was empty.
            if (wasEmpty && _activeSteps.Count > 0)
            {
                // nothing was active before and something is active now, start the FTUE
                TriggerNextStep(param);
                triggered = true;
            }
        }

        return triggered;
    }

    // recursive helper function to grab all the steps that should be triggered by this trigger/action
    void FilterStepsByTrigger(ProfileData profileData, string trigger, List<FTUEStep> allSteps, List<FTUEStep> outFilteredSteps, object param = null)
    {
        // Seen steps are skipped but their children are searched. An unseen step that does not
        // match the trigger hides its children.
        for (int i = 0, iend = allSteps.Count; i < iend; i++)
        {
            FTUEStep step = allSteps[i];
            // see if this step has already been seen
            if (((!string.IsNullOrEmpty(step.SeenFlag)) && profileData.HasSeen(step.SeenFlag)) ||
                ((!string.IsNullOrEmpty(step.TempSeenFlag)) && profileData.HasSeen(step.TempSeenFlag)))
            {
                // this step has been seen, check the children
                List<FTUEStep> children = step.GetChildSteps();
                if (children != null)
                    FilterStepsByTrigger(profileData, trigger, children, outFilteredSteps, param);
            }
            else if (step.IsTriggered(trigger, param))
            {
                // see if the requirements for this step have been seen
                bool requirementMet = true;
                if ((step.RequiredSeenFlag != null) && (step.RequiredSeenFlag.Length > 0))
                    requirementMet &= profileData.HasSeenAll(step.RequiredSeenFlag);
                if ((step.NotSeenFlag != null) && (step.NotSeenFlag.Length > 0))
                    requirementMet &= !profileData.HasSeenAny(step.NotSeenFlag);

                // The Contains check stops a step already queued from being added twice by a
                // repeated trigger.
                if (requirementMet && !_activeSteps.Contains(step))
                {
                    outFilteredSteps.Add(step);
                }
            }
        }

    }

    // event handler for a queued FTUE event
    public bool HandleEvent(IEvent e)
    {
        if (e.GetName() == TriggerFTUEEventName)
        {
            string trigger = e.GetData() as string;
            // The event data is the trigger name queued by steps through TriggerFTUEEventName.
            TriggerEvent(trigger);
        }

        return false;
    }

    /// <summary>
    /// Return true when there are highlights to be shown indicating that the FTUE is Touching the Screen.
    /// </summary>
    /// <returns></returns>
    public bool IsOn()
    {
        return _app.GetUIManager().GetHighlighted() != null;
    }

	/// <summary>
	/// Returns false when no flag is pending. Otherwise it returns the result of TryMarkAsSeen, and
	/// the flag is cleared only on success.
	/// </summary>
	public bool TryResendMarkAsSeenFlag(Action<Json.Value> onSuccessCallback, Action<Json.Value> onFailureCallback)
	{
		TrackingManager trackingManager = _app.GetTrackingManager();
		ProfileData profileData = _app.GetProfile().ProfileData;
		string seenFlagToResend = PlayerPrefs.GetString(ResendFTUEFlag);
		if (string.IsNullOrEmpty(seenFlagToResend) == false)
		{
			// make a wrapper success callback around onSuccessCallback
			// that clears the saved flag
			Action<Json.Value> successCallback = (Json.Value successResult) =>
			{
				PlayerPrefs.SetString(ResendFTUEFlag, string.Empty);
				onSuccessCallback(successResult);
			};

			// have the profile data send the tracking event for this seen flag
			return profileData.TryMarkAsSeen(seenFlagToResend, trackingManager, successCallback, onFailureCallback);
		}

		return false;
	}
}
