/*
 * Runs the watchtower hub scene as a game state. On entry it finds the scene camera and floater
 * UI, and shows the watchtower UI unless a named starting room was requested. Once that UI is
 * ready it plays music, subscribes to events, registers the scene's rooms and a URL handler, then
 * starts a coroutine that opens any starting room and queues the return-to-watchtower popups.
 * Rooms are kept in a dictionary keyed by room name, and at most one of them is active at a time.
 * UI created/removed events set the flag that gates most popups, and OnStateExited undoes the
 * subscriptions, the rooms and the camera.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Registers itself with the event manager inside the ready callback of OnStateEntered, and
/// receives the five events listed there through HandleEvent.
/// </summary>
public class WatchtowerState : RALTARIOGameState, IEventListener
{
	public override string Name { get { return StateKey; } }
	/// <summary>
	/// Static so that ReturnToWatchtowerUI can switch to this state by key without an instance;
	/// Name returns the same value.
	/// </summary>
	public static string StateKey = "WatchtowerState";

    public override string SceneID { get { return Files.launchScene; } }

    public CombatCamera WatchtowerCamera { get { return _camera; } }

    /// <summary>
    /// True only after the watchtower UI created event and while no starting-room switch is in
    /// progress. The FTUE-gated popups check it, so they stay quiet while the player is being moved
    /// into a room.
    /// </summary>
    private bool IsInWatchtowerProper { get { return _watchtowerUIPresent && !_switchingOutToStartingRoom; } }

    public const string WATCHTOWER_RETURN_TO_MAIN_MENU = "ReturnToMainMenu";
    /// <summary>
    /// Every popup queued from this class passes this group identifier, which places the
    /// return-to-watchtower dialogs in one shared UI group.
    /// </summary>
    public const string WATCHTOWER_POPUP_SEQUENCE_UI_GROUP = "watchtowerPopupSequence";

	private CombatCamera _camera;
	/// <summary>
	/// Holds the camera reference found on entry. OnStateExited tears the camera down only if
	/// _camera still equals this reference.
	/// </summary>
	private CombatCamera _cameraVerification;
	private FloatersUIController _floatersUI;
	private Dictionary<string, WatchtowerRoom> _rooms = new Dictionary<string, WatchtowerRoom>();

    private WatchtowerRoom _activeRoom;
    private URLHandler.URLConfigHandle _urlHandle;

    private bool _watchtowerUIPresent;
    private bool _switchingOutToStartingRoom;

    /// <summary>
    /// Stops AutoShowLoginBonuses from opening the login bonuses more than once while the
    /// watchtower UI is present. The flag is reset when the UI removed event arrives.
    /// </summary>
    private bool _calledLoginRewardsShow;

    /// <summary>
    /// IDs of PvP league claim messages that have already been prompted during this state object's
    /// lifetime. An ID is added before its popup is queued, so it is never prompted twice.
    /// </summary>
    private HashSet<string> pvpMessageDialogsShown = new HashSet<string>();

    private void OnReturnToWatchtowerShowPvPLeagueClaim()
    {
        // Same gate as the other FTUE-bound popups: the watchtower UI must be up, the FTUE
        // finished, and the post-FTUE steps over.
        if (IsInWatchtowerProper && App.GetFTUEManager() != null && App.GetFTUEManager().IsFTUEComplete() && !App.GetFTUEManager().IsInPostFTUEStepsAfterFTUEEndFlag())
        {
            // Requests PvP league claim messages in descending order. The popup logic runs in the
            // inbox callback, so it may run after this method has returned.
            RalveRen.Instance.GetInboxManager().GetMessages(ServerTime.Now, (List<InboxMessage> messages) =>
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    InboxMessage msg = messages[i];
                    // At most one popup per call, because of the break below. For example, with
                    // messages A (already shown), B and C, only B is prompted; C waits for a later
                    // return to the watchtower.
                    if (!pvpMessageDialogsShown.Contains(msg.ID))
                    {
                        pvpMessageDialogsShown.Add(msg.ID);
                        LocalizationManager localization_manager = App.GetLocalizationManager();
                        Helpers.QueueConfirmPopup(
                            localization_manager.T("tf_pvp_league_claim_dialog_title"),
                            localization_manager.T("tf_pvp_league_claim_dialog_description"),
                            (PopupBehaviour popup) =>
                            {
                                // The popup is closed first, and then the inbox opens on the Mail
                                // tab at the message that triggered it.
                                popup.Close();
                                InboxUIHub.Show(InboxTab.Mail, msg.ID);
                            },
                            localization_manager.T("tf_go_now"),
                            null,
                            null,
                            false,
                            false,
                            10,
                            null,
                            WATCHTOWER_POPUP_SEQUENCE_UI_GROUP
                        );
                        break;
                    }
                }
            },InboxManager.Sorting.Descending, InboxMessage.MessageType.PvPLeagueClaim);
        }
     }

    private void OnReturnToWatchtowerShowNewAlliance()
    {
        if (IsInWatchtowerProper && App.GetFTUEManager() != null && App.GetFTUEManager().IsFTUEComplete() && !App.GetFTUEManager().IsInPostFTUEStepsAfterFTUEEndFlag())
        {
            var ac = App.GetAllianceController();
            if(ac != null)
            {
                var acp = ac.GetAllianceCacheProfile();
                if(acp != null)
                {
                    // The just-joined and just-rejected checks are independent, so both popups can
                    // be queued in the same call.
                    if(acp.JustJoinedAlliance)
                    {
                        LocalizationManager localization_manager = App.GetLocalizationManager();

                        Helpers.QueueConfirmPopup(
                            localization_manager.T("tf_alliance_justjoined_title"),
                            localization_manager.T("tf_alliance_justjoined_description"),
                            (PopupBehaviour popup) =>
                            {
                                popup.Close();
                                // The just-joined flag is cleared only when the player confirms,
                                // through the alliance controller.
                                App.GetAllianceController().SetJustJoinedAllianceFlag();
                            },
                            localization_manager.T("tf_okay"),
                            null,
                            null,
                            false,
                            false,
                            10,
                            null,
                            WATCHTOWER_POPUP_SEQUENCE_UI_GROUP
                        );
                    }
                    if(acp.JustRejectedByAlliance)
                    {
                        LocalizationManager localization_manager = App.GetLocalizationManager();

                        Helpers.QueueConfirmPopup(
                            localization_manager.T("tf_alliance_justdenied_title"),
                            localization_manager.T("tf_alliance_justdenied_description"),
                            (PopupBehaviour popup) =>
                            {
                                popup.Close();
                                // Same pattern as above: the rejected flag is cleared only from
                                // the confirm callback.
                                App.GetAllianceController().SetJustRejectedbyAllianceFlag();
                            },
                            localization_manager.T("tf_okay"),
                            null,
                            null,
                            false,
                            false,
                            10,
                            null,
                            WATCHTOWER_POPUP_SEQUENCE_UI_GROUP
                        );
                    }
                }
            }
        }
    }

    private void OnReturnWatchTowerShowLevelUp()
    {
        // The flag is cleared before the popup opens, so one level-up shows once. Unlike the other
        // popup checks, this one has no UI or FTUE gate.
        if (App.GetProfile().LevelUp == true)
        {
            App.GetProfile().LevelUp = false;
            PlayerLevelUpPopupHub.Show();
        }
    }

    private void OnReturnWatchTowerShowSpecialOffers()
    {
        StoreManagerV2 storeManager = App.GetStoreManagerV2();

        if (IsInWatchtowerProper && storeManager != null && App.GetFTUEManager() != null && App.GetFTUEManager().IsFTUEComplete() && !App.GetFTUEManager().IsInPostFTUEStepsAfterFTUEEndFlag() && storeManager.ShouldSeeAnySpecialOffer())
        {
            // The offers are marked as viewed before they open, so ShouldSeeAnySpecialOffer
            // decides whether the next return opens them again.
            storeManager.MarkSpecialOffersAsViewed();
            OpenSpecialOffers();
        }
    }

    private void OnReturnToWatchtowerShowRateMe()
    {
        // Called on every return without the UI or FTUE gates; any decision about showing is left
        // to RateMeUIHub.
        RateMeUIHub.Show(App, WATCHTOWER_POPUP_SEQUENCE_UI_GROUP);
    }

    // Checks if login bonuses are available and show login bonuses popup if so
    private void AutoShowLoginBonuses()
    {
        if (IsInWatchtowerProper && !_calledLoginRewardsShow && App.GetFTUEManager() != null && App.GetFTUEManager().IsFTUEComplete() && !App.GetFTUEManager().IsInPostFTUEStepsAfterFTUEEndFlag())
        {
            LoginRewardManager loginManager = App.GetLoginRewardManager();
            // Needs both a collectable daily reward and at least one reward in the current month.
            // With zero rewards configured nothing opens, even when collection is allowed.
            if (loginManager.CanCollectDailyLoginReward && loginManager.NumberOfRewardsInCurrentMonth() > 0)
            {
                LoginBonuses.Show(null);
                _calledLoginRewardsShow = true;
            }
        }
    }


    /// <summary>
    /// When no watchtower state is available, this switches the whole game state to the watchtower.
    /// Otherwise it rolls UI history back to the watchtower UI with a black fade, and after the
    /// transition it calls RoomExited on the active room.
    /// </summary>
    public static void ReturnToWatchtowerUI()
    {
        if (BaseRoomUIController.GetWatchtowerState() == null)
        {
            RalveRen.Instance.SwitchToState(StateKey, null);
            return;
        }

        RalveRen.Instance.GetUIManager().GoBackToUI(WatchtowerUIController.UIKey, 0, false, UITransitionManager.FadeOutInViaBlack, () =>
        {
            WatchtowerState wts = BaseRoomUIController.GetWatchtowerState();
            WatchtowerRoom room = wts.GetActiveRoom();
            if (room != null)
            {
                room.RoomExited();
            }
        });

    }

    /// <summary>
    /// The camera lookup and floater-layer setup come before the UI work, because the ready
    /// callback and later room and camera calls use _camera and _floatersUI.
    /// </summary>
    public override void OnStateEntered(object param)
	{
        _camera = FindObjectOfType<CombatCamera>();
        _cameraVerification = _camera;

		// Sleep is allowed for the state's lifetime and disallowed again in OnStateExited.
		App.SetDeviceCanSleep(true);

        App.GetUIManager().ReplaceLayer((int)UILayerEnums.RoomFloaterLayer, "floaters");
        _floatersUI = FindObjectOfType<FloatersUIController>();
        if (_floatersUI != null)
        {
            _floatersUI.EnableLayer((int)FloatersUIController.FloaterType.Other);
        }

        WatchtowerStateParams watchParams = param as WatchtowerStateParams;

        // Defaults to showing the watchtower UI. It is skipped only when the params carry a
        // RoomUIParam with a non-empty roomName, because the coroutine then opens that room's UI
        // directly.
        bool createWatchtowerUI = true;
        if (watchParams != null && watchParams.startingRoomUIParam != null)
        {
            RoomUIController.RoomUIParam roomParam = watchParams.startingRoomUIParam as RoomUIController.RoomUIParam;
            if (roomParam != null && !string.IsNullOrEmpty(roomParam.roomName))
            {
                createWatchtowerUI = false;
            }
        }

        // Steps that need the watchtower to be ready. InitRooms runs before the coroutine starts,
        // so the room dictionary is already filled when the starting room is opened.
        Action onWatchtowerReady = () =>
        {
            string musicKey = Files.backgroundMusicAssetWatchtower;
            MusicManager musicManager = App.GetMusicManager();
            if (musicManager.HasMusicTrack(musicKey))
            {
                MusicManager.MusicTrack track = musicManager.GetMusicTrack(musicKey);
                musicManager.PlayMusic(track);
            }

            App.GetEventManager().AddListener(this, HarvestManager.HarvestReadyEventName);
            App.GetEventManager().AddListener(this, Profile.TransactionSuccessfulEventName);
            App.GetEventManager().AddListener(this, LoginRewardManager.LoginRewardProfileDataUpdatedEvent);
            App.GetEventManager().AddListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
            App.GetEventManager().AddListener(this, WatchtowerUIController.WatchtowerUIRemovedEvent);


            LocalizationManager localizationManager = App.GetLocalizationManager();
            // Queues any pending generic server messages as popups.
            App.GenericServerMessageHandler.QueueMessagePopups(localizationManager);

            InitRooms();

            // The returned handle is kept only so OnStateExited can unregister this URL
            // configuration.
            _urlHandle = RalveRen.Instance.GetURLHandler().AddURLConfig("dccl", "watchtower", URLWatchtowerCallback);

            App.CoroutineRunner.StartCoroutine(OnReturnToWatchtower(param as WatchtowerStateParams));
        };

        if (createWatchtowerUI)
        {
            // On this path the ready action runs only when the UI manager reports completion. The
            // other branch runs it at once.
            RalveRen.Instance.GetUIManager().GoBackToUIWithNewDataOrCreate(WatchtowerUIController.UIKey, param, onComplete: onWatchtowerReady);
        }
        else
        {
            onWatchtowerReady();
        }
    }

    /// <summary>
    /// Returns an empty string, never null, when no room is active.
    /// </summary>
    public string GetActiveRoomName()
    {
        string result = string.Empty;
        if (_activeRoom != null)
        {
            result = _activeRoom.name;
        }
        return result;
    }

    /// <summary>
    /// Opens the optional starting room, plays any cutscene in its params, and then queues the
    /// popups for arriving at the watchtower. It yields between frames, so the state can be exited
    /// while it is waiting.
    /// </summary>
    private IEnumerator OnReturnToWatchtower(WatchtowerStateParams param)
    {
        if (App == null)
        {
            yield break;
        }
        // Clears the minigame hub layer, which is where GoToUI shows room UIs.
        App.GetUIManager().DismissAllFromLayer((int)UILayerEnums.MinigameHubLayer);
                
        // Remembers the room that was active before any switch. The room extra-action popup below
        // is queued only if the active room is still this one.
        WatchtowerRoom initialRoom = _activeRoom;

        if (param != null)
        {
            bool uiCallComplete = false;
            // Makes IsInWatchtowerProper false while switching, so popups started by the UI
            // created event are held back.
            _switchingOutToStartingRoom = true;

            RoomUIController.RoomUIParam roomParams = param.startingRoomUIParam as RoomUIController.RoomUIParam;
            if (roomParams != null)
            {
                BaseWatchtowerRoomParams baseRoomParams = roomParams.roomParam as BaseWatchtowerRoomParams;
                if (!String.IsNullOrEmpty(baseRoomParams.cutscene))
                {
                    bool cutsceneDone  = false;
                    // When the cutscene ends, the callback goes back one UI and clears the
                    // cutscene name, so entering again with the same params does not replay it.
                    App.GetCutsceneManager().PlayCutscene(baseRoomParams.cutscene, ()=>{
                        App.GetUIManager().GoBackBy(1);
                        cutsceneDone = true;
                        baseRoomParams.cutscene = null;
                    });

                    // Polls once per frame until the cutscene callback has run.
                    while(!cutsceneDone) {
                        yield return null;
                    }
                }
            }
            

            // A RoomUIParam with an empty room name means no room should be entered, so only the
            // dolly camera is set. A null RoomUIParam or a named room goes through GoToUI with
            // history rollback.
            if (roomParams != null && string.IsNullOrEmpty(roomParams.roomName))
            {
                _switchingOutToStartingRoom = false;
                if (_camera != null)
                {
                    _camera.SwitchMode(CombatCameraStrategyKey.Dolly);
                }
            }
            else
            {
                GoToUI(param.startingRoomUI, param.startingRoomUIParam, true, () =>
                {
                    uiCallComplete = true;
                });

                while (!uiCallComplete)
                {
                    yield return null;
                }

                // The switching flag is cleared as soon as the UI call completes, before the wait
                // for the room to finish entering.
                _switchingOutToStartingRoom = false;
                // If a room became active through the UI call, the coroutine waits until it
                // reports IsEntered and then treats it as the initial room. The extra-action popup
                // can then apply to that room.
                if (_activeRoom != null)
                {
                    while (_activeRoom == null || !_activeRoom.IsEntered)
                    {
                        yield return null;
                    }
                    initialRoom = _activeRoom;
                }
            }
        }
        // Have to check for null here, as the player may leave the state before the wait ends
        // This happens during the offline tutorial
        else if (_camera != null)
        {
            _camera.SwitchMode(CombatCameraStrategyKey.Dolly);
        }


        // App is checked again because the coroutine may have yielded across a state exit.
        if (App != null)
        {
            // When the FTUE consumes the enter-watchtower trigger, the hub layer is cleared and
            // every return popup and tracking call below is skipped.
            if (App.GetFTUEManager().TriggerEvent(FTUETrigger.EnterWatchtowerTrigger))
            {
                App.GetUIManager().DismissAllFromLayer((int)UILayerEnums.MinigameHubLayer);
            }
            else
            {
                if (param != null && param.UnlockNewChapter == true)
                {
                    // The unlock-next-chapter event fires only when the params ask for it
                    // explicitly.
                    App.GetEventManager().TriggerEvent(new ObjectEvent(MapManager.UnlockNextChapter, null));
                }
                

                // These popup checks run in this fixed order, and each queues into the shared
                // popup group or opens its own UI.
                OnReturnWatchTowerShowLevelUp();
                OnReturnWatchTowerShowSpecialOffers();
                AutoShowLoginBonuses();
                ShowAbandonedSurvivalModeBattles();
                OnReturnToWatchtowerShowPvPLeagueClaim();
                OnReturnToWatchtowerShowNewAlliance();
                OnReturnToWatchtowerShowRateMe();

                // Show room extra action after the other popups, only if we don't end up transitioning to a different room.
                if (_activeRoom != null && _activeRoom == initialRoom)
                {
                    Helpers.QueueActionPopup((PopupBehaviour popup) =>
                    {
                        // The room is checked again inside the callback, because the popup runs
                        // later and the room may have been exited by then.
                        if (_activeRoom != null)
                        {
                            _activeRoom.OnWatchtowerOpenExtraAction(popup.Close);
                        }
                    }, false, 50, null, WATCHTOWER_POPUP_SEQUENCE_UI_GROUP);
                }

                ShowMissionAlerts();
                App.GetTrackingManager().TrackReturnToWatchtower();
                App.GetPushNotifManager().HandleQueuedNotifications();


                // User properties are refreshed from the current profile data after the return has
                // been tracked.
                App.GetTrackingManager().UpdateUserProperties(App.GetProfile().ProfileData);
            }
        }
    }

    /// <summary>
    /// Drains the abandoned-battle queue, showing one popup and sending one tracking call for each
    /// entry. For example, two stored results give two popups and two TrackSurvivalBattle calls.
    /// </summary>
    private void ShowAbandonedSurvivalModeBattles()
    {
        SurvivalModeManager survivalMode = App.GetSurvivalModeManager();

        BattleResultData battleResults;
        while ((battleResults = survivalMode.PopNextAbandonedBattleResults()) != null)
        {
            List<string> eliminatedNames = new List<string>();

            // Grab list of heroes that were eliminated during the abandoned attack.
            var characterManager = App.GetProfile().CharacterManager;
            LocalizationManager lm = App.GetLocalizationManager();
            // Collects the display names of attacking heroes marked dead. Empty IDs, living
            // heroes, heroes missing from the profile and heroes without a prototype are skipped.
            foreach (string characterId in battleResults.AttackerCharacterStatus.Keys)
            {
                if (string.IsNullOrEmpty(characterId))
                {
                    continue;
                }

                if (!battleResults.AttackerCharacterStatus[characterId].IsDead)
                {
                    continue;
                }

                CharacterInstance character = characterManager.GetCharacterById(characterId);
                if (character == null)
                {
                    continue;
                }

                CharacterPrototype proto = character.GetPrototype();
                if (proto == null)
                {
                    continue;
                }

                // The localized prototype name is wrapped in the same markup tags as the rest of
                // the popup text.
                eliminatedNames.Add("[ffa600]" + lm.T(characterManager.GetCharacterById(characterId).GetPrototype().name) + "[-]");
            }

            // The names are joined with commas, for example "A, B". If no hero died, the joined
            // text is empty and the popup is still queued.
            Helpers.QueueBasicPopup(lm.T("tf_survival_abandoned_popup_title"), lm.T("tf_survival_abandoned_popup_desc", new string[] { "0", string.Join(", ", eliminatedNames.ToArray()) }), lm.T("tf_survival_abandoned_popup_button"), null, true, 10, true, WATCHTOWER_POPUP_SEQUENCE_UI_GROUP, UILayerEnums.ConfirmationLayer);
            App.GetTrackingManager().TrackSurvivalBattle(battleResults, true);
        }
    }
	
	/// <summary>
	/// Does nothing before the FTUE is complete. After that it fetches and clears the mission
	/// alerts from the profile's mission manager.
	/// </summary>
	public void ShowMissionAlerts()
	{
        if (App.GetFTUEManager().IsFTUEComplete() == false)
        {
            return;
        }
        
		App.GetProfile().MissionManager.GetAndClearAlerts();
	}

	/// <summary>
	/// Undoes OnStateEntered: re-enables sleep prevention, unregisters the URL handler and event
	/// listeners, clears the floaters, exits and clears the active room, and then tears down every
	/// room.
	/// </summary>
	public override void OnStateExited()
	{
        App.SetDeviceCanSleep(false);

		RalveRen.Instance.GetURLHandler().RemoveURLConfig(_urlHandle);

        App.GetEventManager().DetachListener(this, HarvestManager.HarvestReadyEventName);
        App.GetEventManager().DetachListener(this, Profile.TransactionSuccessfulEventName);
        App.GetEventManager().DetachListener(this, LoginRewardManager.LoginRewardProfileDataUpdatedEvent);
        App.GetEventManager().DetachListener(this, WatchtowerUIController.WatchtowerUICreatedEvent);
        App.GetEventManager().DetachListener(this, WatchtowerUIController.WatchtowerUIRemovedEvent);

        App.GetUIManager().DismissAllFromLayer((int)UILayerEnums.RoomFloaterLayer);
		
		// The active room is exited and cleared before DestroyRooms, so it gets RoomExited before
		// its Teardown.
		if (_activeRoom != null)
		{
			_activeRoom.RoomExited();
			_activeRoom = null;
		}
		
		DestroyRooms();

        // The camera is torn down only if the reference still matches the one captured on entry.
        if (_camera == _cameraVerification)
        {
            _camera.Teardown();
        }
	}
	
	private void URLWatchtowerCallback(string url, List<KeyValuePair<string, string>> args, out bool shouldSwallowURL)
	{
		//dccl://watchtower?room=<roomname>

        KeyValuePair<string, string> roomArgument = args.Find(x => x.Key == "room");
        // List.Find returns a default pair with a null value when there is no "room" argument, so
        // that case reaches default and is logged.
        switch (roomArgument.Value)
        {
            case "loginbonuses":
                LoginBonuses.Show(null);
                break;
            case "options":
                OptionsUIController.Show(args);
                break;
            case "heroes":
                HeroLibraryHub.Show(RalveRen.Instance.GetProfile());
                break;
            case "superteam":
                GoToUI(SuperteamUI2Controller.UIKey);
                break;
            case "store":
                {
                    KeyValuePair<string, string> tabArgument = args.Find(x => x.Key == "tab");
                    KeyValuePair<string, string> productId = args.Find(x => x.Key == "product");

                    // A tab argument takes precedence over a product argument. For example,
                    // tab=energy with product=x opens the Energy tab and ignores the product.
                    if (!string.IsNullOrEmpty(tabArgument.Value))
                    {
                        StoreProductType productType = StoreProductType.None;
                        switch (tabArgument.Value)
                        {
                            // "none", "item", "pvp" and any unknown tab map to None, while
                            // "heroes" and "packs" both map to Packs.
                            case "none": productType = StoreProductType.None; break;
                            case "item": productType = StoreProductType.None; break;
                            case "currency": productType = StoreProductType.Currency; break;
                            case "energy": productType = StoreProductType.Energy; break;
                            case "pvp": productType = StoreProductType.None; break;
                            case "packs": productType = StoreProductType.Packs; break;
                            case "specialoffer": productType = StoreProductType.SpecialOffer; break;
                            case "heroes": productType = StoreProductType.Packs; break;
                            case "special": productType = StoreProductType.Special; break;
                            case "social": productType = StoreProductType.Social; break;
                            default: productType = StoreProductType.None; break;
                        }

                        StoreHub.Show(productType);
                    }
                    else if (!string.IsNullOrEmpty(productId.Value))
                    {
                        string pId = productId.Value;
                        StoreHub.Show(pId);
                    }
                    else
                    {
                        StoreHub.Show(StoreProductType.None);
                    }
                    break;
                }
            default:
                LoggingManager.Log("WatchtowerState: URL not handle " + roomArgument.Value);
                break;
        }

		
		// Every URL routed here is swallowed, including ones that only reached the log.
		shouldSwallowURL = true;
	}
	
	/// <summary>
	/// Always returns false. Each event name is tested independently, so the order of these checks
	/// is the order of their side effects.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == HarvestManager.HarvestReadyEventName)
		{
		}
		if (evt.GetName() == Profile.TransactionSuccessfulEventName)
		{
			ShowMissionAlerts();
		}

		if (evt.GetName() == LoginRewardManager.LoginRewardProfileDataUpdatedEvent)
		{
			AutoShowLoginBonuses();
		}

        if (evt.GetName() == WatchtowerUIController.WatchtowerUICreatedEvent)
        {
            // The flag is set before the popup checks below, because they require
            // IsInWatchtowerProper.
            _watchtowerUIPresent = true;
            CreateRoomLabels();

            FTUEManager ftueManager = App.GetFTUEManager();
            // During the alliance or red-alerts FTUE only an FTUE trigger fires. The regular
            // popups run only outside those FTUE phases.
            if (ftueManager.IsInFTUEAlliance())
            {
                ftueManager.TriggerEvent(FTUETrigger.EnterWatchtowerAllianceTrigger);
            }
            else if (ftueManager.IsInFTUERedAlerts())
            {
                // Whether the survival room is unlocked decides between going straight to the red
                // alerts screen and entering the red-alerts step.
                if (App.GetProfile().ProfileData.IsRoomUnlocked(SurvivalModeWatchtowerRoom.RoomName))
                {
                    ftueManager.TriggerEvent(FTUETrigger.GoToRedAlertsScreenTrigger);
                }
                else
                {
                    ftueManager.TriggerEvent(FTUETrigger.EnterWatchtowerRedAlertsTrigger);
                }
            }
            else
            {
                AutoShowLoginBonuses();
                OnReturnToWatchtowerShowPvPLeagueClaim();
                OnReturnWatchTowerShowSpecialOffers();
                OnReturnToWatchtowerShowNewAlliance();
                OnReturnToWatchtowerShowRateMe();
            }
        }

        if (evt.GetName() == WatchtowerUIController.WatchtowerUIRemovedEvent)
        {
            _watchtowerUIPresent = false;
            // Resetting this lets the login bonuses open again the next time the watchtower UI is
            // created.
            _calledLoginRewardsShow = false;
        }

		return false;
	}

	/// <summary>
	/// The previous room is told which room is being entered through RoomExited(room), and then the
	/// new room's RoomEntered coroutine runs to completion.
	/// </summary>
	private IEnumerator EnterRoom(WatchtowerRoom room, object param = null)
	{
		if (_activeRoom != null)
		{
			_activeRoom.RoomExited(room);
			_activeRoom = null;
		}			
		
		_activeRoom = room;
			
		yield return App.CoroutineRunner.StartCoroutine(_activeRoom.RoomEntered(param));
	}
	
	/// <summary>
	/// _activeRoom is cleared before RoomExited runs, so code reached from RoomExited already sees
	/// no active room.
	/// </summary>
	public void LeaveRoom(bool unzoom = true, System.Action completeCallback = null)
	{		
		if (_activeRoom != null)
		{
			WatchtowerRoom closingRoom = _activeRoom;
			_activeRoom = null;
			closingRoom.RoomExited();
		}		
	}
	
	// This isn't get/set because coroutines can't be used for properties
	public Coroutine SwitchToRoom(string roomName, object param)
	{
		// The camera snaps to the room's node before the enter coroutine starts. The returned
		// Coroutine lets callers yield until the room has finished entering.
		WatchtowerRoom enterRoom = GetRoom(roomName);
		SnapToCameraNode(enterRoom.cameraNode, null);
		return App.CoroutineRunner.StartCoroutine(EnterRoom(enterRoom, param));
	}

	public WatchtowerRoom GetRoom(string name)
	{
		WatchtowerRoom room = null;
		// TryGetValue leaves room null for an unknown name. A null name throws from the
		// dictionary.
		_rooms.TryGetValue(name, out room);	
		return room;
	}

	public void CreateRoomLabels()
	{
        // Existing labels are destroyed first, so each UI creation event leaves exactly one label
        // per registered room.
        App.GetWatchtowerController().DestroyLabels();

		foreach (KeyValuePair<string, WatchtowerRoom> iter in _rooms)
		{
			WatchtowerRoom room = iter.Value;
			room.ShowLabel();
		}
	}
	
	public void DestroyRoomLabels()
	{
        // Tolerates a missing App or controller, so it can be called during teardown.
        if (App != null)
        {
            WatchtowerV2Controller wController = App.GetWatchtowerController();

            if (wController != null)
            {
                wController.DestroyLabels();
            }
        }
	}

	public WatchtowerRoom GetActiveRoom()
	{
		return _activeRoom;
	}

	public void SnapToCameraNode(CombatCameraNode node, System.Action cb)
	{
		// With a null node it returns without switching the camera, hiding the floaters or
		// invoking cb.
		if (node == null)
			return;

		// The zoom strategy receives the callback and the target node before the camera switches
		// to zoom mode.
		CombatCameraZoomStrategy zoomStrategy = _camera.GetStrategy(CombatCameraStrategyKey.Zoom) as CombatCameraZoomStrategy;
		if (zoomStrategy != null)
		{
			zoomStrategy.Snap(node, cb);
			_camera.SwitchMode(CombatCameraStrategyKey.Zoom);
		}
		
        _floatersUI.HideAll();
	}

	public void UnzoomFromTarget(System.Action cb = null)
	{
        // The return-to-main-menu event is queued every time, even when no zoom strategy exists.
        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(WATCHTOWER_RETURN_TO_MAIN_MENU, null));

        CombatCameraZoomStrategy zoomStrategy = _camera.GetStrategy(CombatCameraStrategyKey.Zoom) as CombatCameraZoomStrategy;
		if (zoomStrategy != null)
		{
            App.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, "CameraTransition"));
			_camera.SwitchMode(CombatCameraStrategyKey.Dolly);
			// cb runs right after the switch to dolly mode, and only when a zoom strategy exists.
			// The floaters reappear only when the full-screen fade reports completion.
			if (cb != null)
			{
				cb();
			}
            FadeToColorController fadeController = RalveRen.Instance.GetFullscreenFadeToColor();
            fadeController.AddCallbackOnFadeComplete(_floatersUI.ShowAll);
		}
	}
	
    public void OpenStore(StoreProductType productType)
    {
        StoreHub.Show(productType);
    }

    public void OpenOptions()
    {
        OptionsUIController.Show();
    }

    public void OpenSpecialOffers()
    {
        SpecialOfferUIController.Show(uiGroupIdentifier: WATCHTOWER_POPUP_SEQUENCE_UI_GROUP);
    }

    public void OpenAlliance()
    {

        var allianceConfigManager = RalveRen.Instance.GetAllianceConfigManager();
        var profile = RalveRen.Instance.GetProfile();
        // Players below the alliance creation level get a popup and no server request. For
        // example, with a requirement of 10, a level 9 player sees the popup showing the value 10.
        if (profile.ProfileData.Level < allianceConfigManager.allianceCreationMinimumLevelReq)
        {
            LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
            var minimumLeveltxt = allianceConfigManager.allianceCreationMinimumLevelReq.ToString();
            Helpers.QueueBasicPopup(localizationManager.T("tf_alliance_create_does_not_meet_req_title"), localizationManager.T("tf_alliance_create_does_not_meet_req", new string[] { "level", minimumLeveltxt }),localizationManager.T("tf_okay"));
            return;
        }
        var player = RalveRen.Instance.GetAlvitiaNet().TransactionEngine.Identity.AccountId;

        // The user data request is sent with the player's account ID, and OnAllianceUserCallback
        // chooses the hub.
        RalveRen.Instance.GetAllianceController().GetUserData(player ,OnAllianceUserCallback);
      
    }

    public void OpenAllianceMission()
    {

        var allianceConfigManager = RalveRen.Instance.GetAllianceConfigManager();
        var profile = RalveRen.Instance.GetProfile();
        if (profile.ProfileData.Level < allianceConfigManager.allianceCreationMinimumLevelReq)
        {
            LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
            var minimumLeveltxt = allianceConfigManager.allianceCreationMinimumLevelReq.ToString();
            Helpers.QueueBasicPopup(localizationManager.T("tf_alliance_create_does_not_meet_req_title"), localizationManager.T("tf_alliance_create_does_not_meet_req", new string[] { "level", minimumLeveltxt }), localizationManager.T("tf_okay"));
            return;
        }
        var player = RalveRen.Instance.GetAlvitiaNet().TransactionEngine.Identity.AccountId;

        RalveRen.Instance.GetAllianceController().GetUserData(player, OnAllianceMissionUserCallback);

    }

    /// <summary>
    /// A failed request and a successful one for a player outside an alliance both lead to the
    /// join-first popup. Only a member opens the missions tab.
    /// </summary>
    public void OnAllianceMissionUserCallback(Json.Value result)
    {

        if (result["success"].AsBoolean == true){
            var userData = new AllianceUserData(result["result"]);
           
            if(userData.inAlliance){
               
                AllianceMissionHub.Show(BaseAllianceHUB.AllianceTabType.Missions);
            }else
            {
                JoinAllianceFirstForMissions();
            }
        } else
        {
            JoinAllianceFirstForMissions();

        }

    }

    public void OnAllianceUserCallback(Json.Value result)
    {

        // Only a successful result for a member opens the alliance hub. Every other outcome opens
        // the join tab.
        if (result["success"].AsBoolean == true)
        {
            var userData = new AllianceUserData(result["result"]);
            if (userData.inAlliance)
            {
                AllianceHub.Show(BaseAllianceHUB.AllianceTabType.Alliance);
            }else
            {
                NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);

            }
        }
        else
        {
            NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);

        }

    }

	/// <summary>
	/// Does nothing if the map terminal room is not registered. The level requirement is used only
	/// as text in the lock popup shown when the arena is not active.
	/// </summary>
	public void OpenPvP(PvpHub.PvpTabType tab = PvpHub.PvpTabType.Matches)
	{
		PvPNodeManager pvpMgr = App.GetProfile().PvPNodeManager;

        MapTerminalWatchtowerRoom mapTerminalRoom = GetRoom(MapTerminalWatchtowerRoom.RoomName) as MapTerminalWatchtowerRoom;
		if (mapTerminalRoom != null)
		{	
			int levelReq = mapTerminalRoom.PlayerLevelRequirement();
			
			if (pvpMgr.GetArenaDisplayState() == ArenaState.Active)
			{
				PvpHub.Show(tab);
			}
			else
			{
				LocalizationManager lm = App.GetLocalizationManager();
                GenericConfirmController.ShowPopup(
                    lm.T("tf_pvp_lock_title"),
                    lm.T("tf_pvp_lock_desc", new string[] { "level", levelReq.ToString() }),
                    PopupManager.ClosePopup,
                    lm.T("tf_continue"));
			}
		}
	}

    public void OpenNews()
    {
        Debug.LogError("News system is no longer supported");
    }

    #region == MOVE THIS 

    /// <summary>
    /// Registers each WatchtowerRoom in the scene under its roomName. If names repeat, only the
    /// first object found is set up and kept.
    /// </summary>
    private void InitRooms()
    {
        _rooms.Clear();

        //initialize our room objects
        var characterSpawner = FindObjectOfType<CharacterSpawner>();

        WatchtowerRoom[] rooms = FindObjectsOfType<WatchtowerRoom>();
        foreach (var room in rooms)
        {
            if (_rooms.ContainsKey(room.roomName) == false)
            {
                room.Setup(App, characterSpawner);
                _rooms.Add(room.roomName, room);
            }
        }

        // Leaves the camera in dolly mode and sets up the dolly strategy once all rooms exist.
        CombatCameraDollyStrategy dolly = _camera.SwitchMode(CombatCameraStrategyKey.Dolly) as CombatCameraDollyStrategy;
        if (dolly != null)
        {
            dolly.Setup();
        }
    }

    private void DestroyRooms()
    {
        // Tears down every registered room and then empties the dictionary, so a later InitRooms
        // starts fresh.
        foreach (var iter in _rooms)
        {
            iter.Value.Teardown();
        }
        _rooms.Clear();
    }

   
    #endregion

    public void GoToUI(string UIKey, object uiParam = null, bool attemptUIHistoryRollback = false, Action onComplete = null, bool allowWhileQueueIsBusy = true)
    {
        // Both branches use the minigame hub layer and a fade through black. Rollback reuses the
        // UI if it is already in history, and otherwise creates it.
        if (attemptUIHistoryRollback)
        {
            RalveRen.Instance.GetUIManager().GoBackToUIWithNewDataOrCreate(UIKey, uiParam, UIGroupStack.ShowFlag.None, (int)UILayerEnums.MinigameHubLayer, true, UITransitionManager.FadeOutInViaBlack, onComplete, null, allowWhileQueueIsBusy);
        }
        else
        {
            RalveRen.Instance.GetUIManager().Show(UIKey, uiParam, UIGroupStack.ShowFlag.None, (int)UILayerEnums.MinigameHubLayer, UITransitionManager.FadeOutInViaBlack, onComplete, null, allowWhileQueueIsBusy);
        }
    }

    private void JoinAllianceFirstForMissions()
    {
        LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
        // After the player confirms, the not-in-alliance hub opens on its Join tab.
        Helpers.QueueBasicPopup(localizationManager.T("tf_join_alliance_for_alliance_missions_title"), localizationManager.T("tf_join_alliance_for_alliance_missions_desc"), localizationManager.T("tf_okay"), ()=>
                {
                    NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);
                });
    }

}
