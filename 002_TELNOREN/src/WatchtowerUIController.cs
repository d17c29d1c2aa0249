/*
 * Drives the main hub screen's HUD: player name and level bar, PvP league icon, badges,
 * special-offer and PvP leaderboard timers, chat and KTPlay buttons, and which buttons show during
 * cutscenes and the FTUE. OnEnter caches the app in _app and schedules a recurring refresh task.
 * It also subscribes to profile, currency, PvP, cutscene, campaign, resume and KTPlay events, sets
 * up the top bar and chat, and prunes event seen-data. HandleEvent reacts to those events while
 * the screen is up, and OnExit undoes the setup, then clears _app so the methods that guard on it
 * do nothing. Click handlers mostly forward to the current WatchtowerState, and static members
 * allow only one Android quit dialog to be open at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

public class WatchtowerUIController : UIElement, IEventListener
{
	public delegate void OnButtonClickedDelegate();
	
	public static readonly string UIKey = "watchtower.ui";
	/// <summary>
	/// OnEnter queues the created event, while OnExit triggers the removed event directly, before
	/// its listeners are detached.
	/// </summary>
	public static string WatchtowerUICreatedEvent = "WatchtowerUICreated";
	public static string WatchtowerUIRemovedEvent = "WatchtowerUIRemoved";

	public event OnButtonClickedDelegate OnHomeClicked;

	[Header("User")]
	[SerializeField] private UILabel usernameLabel;
	[SerializeField] private UISprite pvpLeagueIcon;
	[SerializeField] private UILabel userLevelLabel;
	[SerializeField] private UIProgressBar userLevelProgress;
	[SerializeField] private UILabel userLevelProgressPercentage;
	
	[SerializeField] private UISprite userRenameIcon;
	[SerializeField] private BoxCollider userNameInput;


	[Header("Inbox")]
	[SerializeField] private UIButton inboxButton;

    // KTPlay
    [SerializeField, Header("KTPlay")] private UIButton ktplayButton;

	// Chat
	[SerializeField, Header("Chat")]
	private UIButton chatButton;
	[SerializeField] private ChatTickerHub chatTickerHub;

	// Leaderboard
	[SerializeField, Header("Leaderboard")] private UIButton leaderboardButton;

	// PvP Leaderboard
	[SerializeField, Header("PvP Leaderboard")] private UIButton pvpTop100Button;
	[SerializeField] private UILabel pvpTop100TimerLabel;

	// Missions
	[SerializeField, Header("Missions")] private UIWidget missionRoomButton;
	[SerializeField] private UILabel missionLabel;
	
	// Alliances
	[SerializeField, Header("Alliances")] private UIWidget allianceRoomButton;
	[SerializeField] private UILabel allianceLabel;

	// Special Offers
	[SerializeField, Header("Special Offers")] private UIButton specialOfferButton;
	[SerializeField] private UILabel specialOfferTimerLabel;

	/// <summary>
	/// Handle of the refresh task registered in OnEnter, where -1 means none is held. OnExit
	/// cancels only when the value is not -1, then resets it, so a second exit does not cancel
	/// again.
	/// </summary>
	private int _updateTask = -1;
	private int _timerTask = -1;
	[SerializeField, Header("Top Bar")] private UITopBarHub topBarHub;
	[SerializeField] private UIButton optionsButton;
	
	[Header("Containers")]
	[SerializeField] private UIWidget buttonContainer;
	/// <summary>
	/// SetButtonsVisible toggles these objects as one group and skips null entries.
	/// </summary>
	[SerializeField] private List<GameObject> ContainerButtons;
	[SerializeField] private List<GameObject> ContainerTopBar;
	/// <summary>
	/// RepositionGrids re-lays these grids after any button is shown or hidden, so the remaining
	/// buttons close up the gaps. Null entries are skipped.
	/// </summary>
	[SerializeField] private List<UIGrid> Grids;
	
	[Header("Badges")]
	// Badges
	[SerializeField] private BadgeBehaviour heroesBadge;
	[SerializeField] private BadgeBehaviour storeBadge;
	[SerializeField] private BadgeBehaviour missionsBadge;
	[SerializeField] private BadgeBehaviour inboxBadge;
	[SerializeField] private BadgeBehaviour allianceBadge;
	
	// Alliance Missions
	[SerializeField] private BadgeBehaviour allianceMissionsBadge;

    // KTPlay
    [SerializeField] private BadgeBehaviour ktplayBadge;
		
	/// <summary>
	/// Set in OnEnter and set to null at the end of OnExit. Handlers that check it for null
	/// therefore do nothing once the screen has exited.
	/// </summary>
	private RalveRen _app;
	
	private VFXBase _cardRoomVFXInstance;

	// AddLabels
	[Header("Labels")] 
	[SerializeField] private UILabel storeLabel;
	[SerializeField] private UILabel heroesLabel;
	[SerializeField] private UILabel teamsLabel;
	[SerializeField] private UILabel socialLabel;
	
	public UITopBarHub TopBarHub { get { return topBarHub; }}

	/// <summary>
	/// True from OnUserNameClick until ResolveCallback runs. While it is set, a second auth request
	/// is blocked, and an application-resume event makes HandleEvent relaunch the app.
	/// </summary>
	private bool _performingSocialAuth;
	
	private void SetCurrentCardRoomVFXInstance(VFXBase v)
	{
			_cardRoomVFXInstance = v;
	}

	/// <summary>
	/// Looks only at UI layer 80 and returns the first controller that GetElementsByType gives, or
	/// null when that array is empty.
	/// </summary>
	public static WatchtowerUIController GetActive()
	{
		UILayer uiTopLayer = RalveRen.Instance.GetUIManager().GetLayer(80);
		var watchtowersFound = uiTopLayer.GetElementsByType<WatchtowerUIController>();
		return watchtowersFound.Length == 0 ? null : watchtowersFound[0];
	}

	private void Awake()
	{
		// The league icon starts hidden until UpdatePvPLeagueIcon finds a ladder entry for the
		// player.
		pvpLeagueIcon.gameObject.SetActive(false);
	}
	
	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		if (_app != null)
		{
			// The task refreshes the level bar, offer timer and PvP timer on each run. The three
			// direct calls after it fill those values straight away instead of waiting for the
			// first run.
			_updateTask = _app.AddTask(() =>
			{
				UpdateCurrencies();
				UpdateSpecialOfferButton();
				UpdatePvPTop100Button();
			}, 1, true);

			UpdateCurrencies(true);
			UpdateSpecialOfferButton();
			UpdatePvPTop100Button();

			// Each AddListener here is paired with a DetachListener in OnExit. A new subscription
			// needs its matching detach there, or this controller stays registered after it exits.
			_app.GetEventManager().AddListener(this, Profile.ProfileLoadedEventName);
			_app.GetEventManager().AddListener(this, Profile.CurrencyChangedEventName);
			_app.GetEventManager().AddListener(this, PvPMatchManager.PvPMatchDataUpdatedEvent);
			_app.GetEventManager().AddListener(this, CutsceneUIController.EVENT_CUTSCENE_STARTED);
			_app.GetEventManager().AddListener(this, CutsceneUIController.EVENT_CUTSCENE_ENDED);
			_app.GetEventManager().AddListener(this, "AvailableCampaignsUpdated");
			_app.GetEventManager().AddListener(this, RalveRen.ApplicationResumeEventName);

            // KTPlay
            _app.GetEventManager().AddListener(this, "KTPLAY_SDK_AVAILABILITY_CHANGED");
            _app.GetEventManager().AddListener(this, "KTPLAY_LOGGEDIN_STATUS_CHANGED");

			_app.GetInboxManager().MarkDirty();
		}

		// Sets up the badges and applies button visibility. That step repositions the grids and
		// can fire the FTUE "Watchtower" event.
		this._setVisibility(true, null);

		var state = BaseRoomUIController.GetWatchtowerState();
		if (state != null)
		{
			state.UnzoomFromTarget(null);
		}
		
		var profile = _app.GetProfile();
		profile.GetWatchtowerBadgingInfo();

		if (_app != null)
		{
			var initParams = new UITopBarHub.UITopBarParams
			{
				currencies = new List<string>
				{
					"Tempus",
					"HeroPoints",
					"PvP",
					"Energy",
					"Stamina"
				}
			};
			
			// The top bar is entered together with this screen, using these five currency keys in
			// this order.
			TopBarHub.InvokeOnEnter(1, initParams);
			
			// When chat is enabled, its button becomes active and the ticker joins the alliance
			// group. The grids are re-laid because the row gained a button. When chat is disabled,
			// the button is hidden only if chatTickerHub is assigned.
			if (_app.GetProfile().ChatManager.IsChatProfileEnable)
			{
				chatButton.gameObject.SetActive(true);
				chatTickerHub.Setup(_app, ChatConstants.AllianceChatGroup);
				
				RepositionGrids();
			}
			else if (chatTickerHub != null)
			{
				chatButton.gameObject.SetActive(false);
			}
		}
		
		storeLabel.text = _app.GetLocalizationManager().T("tf_storeButton");
		missionLabel.text = _app.GetLocalizationManager().T("tf_missionsButton");
		heroesLabel.text = _app.GetLocalizationManager().T("tf_heroesButton");
		teamsLabel.text = _app.GetLocalizationManager().T("tf_teamsButton");
		socialLabel.text = _app.GetLocalizationManager().T("tf_socialButton");
		allianceLabel.text = _app.GetLocalizationManager().T("tf_allianceButton");
		
		// Events
		// Update cache, prune old data
		var scheduler = _app.GetCampaignManager().ScheduleManager;
		var optionsManager = _app.GetOptionsManager();
		// Each call pairs one subtype's cache id with the same subtype and the same
		// ServerTime.Now. Seen-data for None, CharacterEvent and LegendaryEvent events is
		// therefore pruned against that subtype's current schedule. Any other subtype would need
		// its own call.
		EventSeenTracking.GarbageCollectSeenData(optionsManager, ServerTime.Now, scheduler.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(CampaignSubType.None), ServerTime.Now, CampaignSubType.None).Data);
		EventSeenTracking.GarbageCollectSeenData(optionsManager, ServerTime.Now, scheduler.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(CampaignSubType.CharacterEvent), ServerTime.Now, CampaignSubType.CharacterEvent).Data);
		EventSeenTracking.GarbageCollectSeenData(optionsManager, ServerTime.Now, scheduler.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(CampaignSubType.LegendaryEvent), ServerTime.Now, CampaignSubType.LegendaryEvent).Data);
		
		_app.GetEventManager().QueueEvent(new ObjectEvent(WatchtowerUICreatedEvent, null));

		// These run after the setup above because both read through _app.
		UpdateName();
		this.CheckKTPlayAvailability();
	}
	
	private void RepositionGrids()
	{
		// Index loop over the serialized list; null slots, such as unassigned inspector entries,
		// are skipped.
		for (int gridIndex = 0; gridIndex < Grids.Count; gridIndex++)
		{
			var grid = Grids[gridIndex];
			if (grid != null)
			{
				grid.Reposition();
			}
		}
	}

	/// <summary>
	/// Guards SetupBadges and TeardownBadges so repeated _setVisibility calls neither set up twice
	/// nor tear down a badge that was never set up.
	/// </summary>
	private bool _badgesSetup;

	private void SetupBadges()
	{
		if (!_badgesSetup)
		{
			_badgesSetup = true;

			var characterManager = _app.GetProfile().CharacterManager;
            var ownedCharacters = characterManager.OwnedCharacters;

            // Owned proto ids go into a set first, so the loop below tests membership in constant
            // time, and entries it appends do not affect that test. For example, with owned {A, B}
            // and ownable [A, B, C, D] where only C can be unlocked, C is appended and D is not.
            var ownedCharacterSet = new HashSet<string>();
            for (int i = 0; i < ownedCharacters.Count; i++)
            {
            	ownedCharacterSet.Add(ownedCharacters[i].ProtoID);
            }

            string[] ownableCharacterIDs = _app.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();
            var heroRankUpController = _app.GetHeroRankUpController();
            for (int i = 0; i < ownableCharacterIDs.Length; i++)
            {
            	if (!ownedCharacterSet.Contains(ownableCharacterIDs[i]) && heroRankUpController.CanUnlockCharacter(ownableCharacterIDs[i], _app.GetProfile()))
            	{
            		// Unlockable characters are added to the list read from OwnedCharacters, and
            		// the heroes badge receives that same list object.
            		ownedCharacters.Add(characterManager.GetCharacterByProtoId(ownableCharacterIDs[i]));
                }
            }

			heroesBadge.Setup(new CharacterListBadgeContext()
			{
				characters = ownedCharacters
			});

			storeBadge.Setup(null);
			
			// The badge gets a delegate instead of a list, so it reads the mission list at the
			// time it evaluates.
			missionsBadge.Setup(new MissionListBadgeContext()
			{
				missionsDelegate = () => { return _app.GetProfile().MissionManager.Missions; }
			});
			
			inboxBadge.Setup(null);

			allianceBadge.Setup(null);
			
			allianceMissionsBadge.Setup(null);

		    // KTPlay
            if (ktplayBadge != null)
            {
                ktplayBadge.Setup(null);
            }
		}
	}

	private void TeardownBadges()
	{
		if (_badgesSetup)
		{
			_badgesSetup = false;
			
			// Tears down the same badges that SetupBadges set up, including the optional KTPlay
			// one.
			heroesBadge.Teardown();
			storeBadge.Teardown();
			missionsBadge.Teardown();
			inboxBadge.Teardown();
			allianceBadge.Teardown();
			allianceMissionsBadge.Teardown();

		    // KTPlay
            if (ktplayBadge != null)
            {
                ktplayBadge.Teardown();
            }
		}
	}
	
	protected override void OnExit(int direction)
	{
		// Badges are torn down first, then the removed event fires, listeners are detached, tasks
		// are cancelled, the chat ticker and card room effect are ended, and _app is cleared last.
		TeardownBadges();
		if (_app != null && _app.GetEventManager() != null)
		{
			this._app.GetEventManager().TriggerEvent(new ObjectEvent(WatchtowerUIRemovedEvent, null));
			_app.GetEventManager().DetachListener(this, Profile.CurrencyChangedEventName);
			_app.GetEventManager().DetachListener(this, PvPMatchManager.PvPMatchDataUpdatedEvent);
			_app.GetEventManager().DetachListener(this, Profile.ProfileLoadedEventName);
			_app.GetEventManager().DetachListener(this, CutsceneUIController.EVENT_CUTSCENE_STARTED);
			_app.GetEventManager().DetachListener(this, CutsceneUIController.EVENT_CUTSCENE_ENDED);
			_app.GetEventManager().DetachListener(this, "AvailableCampaignsUpdated");
			_app.GetEventManager().DetachListener(this, RalveRen.ApplicationResumeEventName);
			_app.GetEventManager().DetachListener(this, "KTPLAY_SDK_AVAILABILITY_CHANGED");
			_app.GetEventManager().DetachListener(this, "KTPLAY_LOGGEDIN_STATUS_CHANGED");
		}
		if (_app != null)
		{
			if (this._updateTask != -1)
			{
				_app.CancelTask(_updateTask);
				_updateTask = -1;
			}

			if (this._timerTask != -1)
			{
				_app.CancelTask(_timerTask);
				_timerTask = -1;
			}
			// The ticker is torn down only when _app is set; OnEnter set the ticker up through the
			// same _app.
			chatTickerHub.Teardown();
		}
		
		// Filled through SetCurrentCardRoomVFXInstance; here the effect is ended and the reference
		// released.
		if (_cardRoomVFXInstance != null)
		{
			_cardRoomVFXInstance.EndEffect();
			_cardRoomVFXInstance = null;
		}
		
		_app = null;
	}

	public bool HandleEvent(IEvent evt)
	{
		// Logic to determine when panel should be visible
		if (evt.GetName() == Profile.CurrencyChangedEventName
			|| evt.GetName() == Profile.ProfileLoadedEventName)
		{
			this.UpdateCurrencies();
			this._setVisibility(true);
		}
		else if (evt.GetName() == PvPMatchManager.PvPMatchDataUpdatedEvent)
		{
			this.UpdatePvPLeagueIcon();
		}
		else if (evt.GetName() == CutsceneUIController.EVENT_CUTSCENE_STARTED)
		{
			// Buttons hidden here come back only at cutscene end, and only when the current state
			// is a WatchtowerState whose active room is not the heroes room.
			SetButtonsVisible(false);
		}
		else if (evt.GetName() == "KTPLAY_SDK_AVAILABILITY_CHANGED")
		{
			this.CheckKTPlayAvailability();
		}
		else if (evt.GetName() == "KTPLAY_LOGGEDIN_STATUS_CHANGED")
		{
			this.CheckKTPlayAvailability();
		}
		else if (_app != null)
		{
			if (evt.GetName() == CutsceneUIController.EVENT_CUTSCENE_ENDED)
			{
				WatchtowerState watchtowerState = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
				if (watchtowerState != null && HeroesWatchtowerRoom.RoomName != watchtowerState.GetActiveRoomName())
				{
					SetButtonsVisible(true);
				}
			}
			// resumed while the FB popup was being shown. Relaunch to force handling of our deeplink
			else if (evt.GetName() == RalveRen.ApplicationResumeEventName && _performingSocialAuth)
			{
				// Relaunches only when the resume arrives while _performingSocialAuth is still
				// true, which the existing comment ties to the social login popup.
				_app.Relaunch();
			}
		}

		return false;
	}

	public void OnHomeButton()
	{
		// The null check covers the case where OnHomeClicked has no subscribers.
		if (OnHomeClicked != null)
		{
			OnHomeClicked();
		}
	}

	/// <summary>
	/// Grabs and displays the latest currency information.
	/// </summary>
	public void UpdateCurrencies(bool isFirstFrame = false)
	{
		if (_app == null)
		{
			return;
		}
		// Only the level label, the XP bar and the percentage are written here, and only for a
		// profile that reports IsLoaded.
		Profile userProfile = _app.GetProfile();
		if (userProfile != null && userProfile.IsLoaded)
		{
			var level = _app.GetProfile().ProfileData.Level;
			userLevelLabel.text = _app.GetLocalizationManager()
			                      .T("tf_simple_level_only_pattern", new[] {"1", level.ToString()});
			
			var playerData = _app.GetProgressionDataManager().HeroLevelCostData;
			var heroLevelData = playerData.GetPlayerLevelData(level);
			
			// update experience level progress and label
			if (lastUserXP != _app.GetProfile().ProfileData.XP + heroLevelData.PlayerTotalXP)
			{
				long levelRequirementXP = heroLevelData.PlayerXPtoLevel;
				
				// For example, XP 450 with PlayerXPtoLevel 1000 gives a ratio of 0.45, shown as
				// 45%. A ratio of 0.999 floors to 99.
				var percentageComplete = userProfile.ProfileData.XP / (float)levelRequirementXP;
				var percent = Mathf.FloorToInt(percentageComplete * 100.0f);
					
				// show 100% when we're at max level
				if (level == playerData.HeroMaxLevel && userProfile.ProfileData.XP >= heroLevelData.PlayerXPtoLevel)
				{
					percent = 100;
				}
				// cap it at 99 to communicate that we've reached another level but cannot level up
				else if (userProfile.ProfileData.XP >= heroLevelData.PlayerXPtoLevel)
				{
					percent = 99;
				}

				// The bar gets the raw ratio, which is not capped like the label, so XP above the
				// requirement gives a value above 1.
				userLevelProgress.value = percentageComplete;
				userLevelProgressPercentage.text = string.Format("{0}%", percent);

				lastUserXP = _app.GetProfile().ProfileData.XP + heroLevelData.PlayerTotalXP;
			}
		}
	}

	private void UpdatePvPLeagueIcon()
	{
		bool isVisible = false;
		if (_app != null)
		{
			ArenaLadderData data = _app.GetProgressionDataManager().ArenaLadderData;

			Profile profile = _app.GetProfile();

			// we want to show the current league we're in
			var vp = (int)profile.ProfileData.GetCurrencyRaw(Currency.VictoryPoints);
			var rank = profile.PvPMatchManager.matchData.rank;
			// The ladder entry comes from victory points together with the PvP rank. A null entry
			// means no league matched, and the icon stays hidden.
			ArenaLadderData.ArenaLadderEntry round = data.GetLadderEntry(vp, rank);


			if (round != null)
			{
				isVisible = true;

				pvpLeagueIcon.spriteName = round.Icon;
			}

			// Check if the User is permitted (Based on Admin Console) to view the arena
			var nodeManager = profile.PvPNodeManager;
            this.pvpLeagueIcon.gameObject.SetActive(true);
            // Desaturation is set whether or not an entry was found, and it applies when there is
            // no node manager or the arena display state is not Active. The active state is then
            // decided by isVisible after this block.
            this.pvpLeagueIcon.Desaturated = (nodeManager == null) || (nodeManager.GetArenaDisplayState() != ArenaState.Active);
		}
		pvpLeagueIcon.gameObject.SetActive(isVisible);
	}

	private void UpdateName()
	{
		if (_app != null)
		{
			//remove any unicode character that might be used to craft your name
			string name = string.Empty;
			name = _app.GetProfile().ProfileData.Name;
			// Each run of characters outside the 0–127 range is removed before the length check.
			// For example, "Ærik the Bold Defender" becomes "rik the Bold Defender" (21
			// characters) and is then cut to "rik the Bold D...".
			name = Regex.Replace(name, @"[^\u0000-\u007F]+", string.Empty);
			// The name input collider and the rename icon are disabled on every call.
			userNameInput.enabled = false;
			userRenameIcon.enabled = false;
			if (name.Length > 14)
			{
				name = name.Substring(0, 14)+"...";
			}
			this.usernameLabel.text = name;
		}

	}

	public void OnUserNameClick()
	{
		// Starts a fresh social-platform auth only when none is in progress and the platform is
		// not yet authenticated. The flag is set before the request so that a resume during the
		// platform dialog is handled by HandleEvent.
		if (!_performingSocialAuth && !_app.GetNetworkManager().IsSocialPlatformAuthenticated)
		{
			// name change interface is a special case
			_performingSocialAuth = true;
			_app.GetNetworkManager().ReTriggerFreshPlatformSocialAuth((success, code, response) => ResolveCallback(success, code, response));
		}

	}
	
	private void ResolveCallback(bool success, AlvitiaHTTPCode code, Json.Value response)
	{
		// The flag is cleared on every callback. The app relaunches only on success, outside an
		// account conflict, and while this controller still holds _app, that is, before OnExit.
		_performingSocialAuth = false;
		if (!NetworkManager.IsInAccountConflict)
		{
			if (success)
			{
				if (_app != null)
				{
					_app.Relaunch();
				}
			}
		}
	}

	#region Set Button Visiblility methods
	private void SetMissionRoomButtonVisible(bool visible)
	{
		missionRoomButton.gameObject.SetActive(visible);
		RepositionGrids();
	}
	
	private void SetAllianceRoomButtonVisible(bool visible)
	{
		allianceRoomButton.gameObject.SetActive(visible);
		RepositionGrids();
	}

	private void SetPvPTop100ButtonVisible(bool visible)
	{
		if (_app != null)
		{
			// pvpSeen is a constant true here, so the button follows visible whenever _app is set.
			// Without _app the button is left as is, but the grids are still re-laid.
			bool pvpSeen = true;
			this.pvpTop100Button.gameObject.SetActive(visible && pvpSeen);
		}

		RepositionGrids();
	}
	
	private void SetSpecialOfferButtonVisible(bool visible, bool force = false)
	{
		if (force)
		{
			// The force path skips ShouldSeeAnySpecialOffer. UpdateSpecialOfferButton uses it
			// because it has already checked the active offers and their expiry.
			specialOfferButton.gameObject.SetActive(visible);
		}
		else if (_app != null)
		{
			// Note, that ShouldSeeAnySpecialOffer doesn't check whether they are active now.
			// That would be a combination of ShouldSeeSpecialOffer and IsSpecialOfferActive.
			bool shouldSee = _app.GetStoreManagerV2().ShouldSeeAnySpecialOffer(false);
			this.specialOfferButton.gameObject.SetActive(visible && shouldSee);
		}

		RepositionGrids();
	}

	private void SetLeaderboardButtonVisible(bool visible)
	{
		leaderboardButton.gameObject.SetActive(false);
	}
	
	private void SetInboxButtonVisible(bool visible)
	{
		inboxButton.gameObject.SetActive(visible);
		RepositionGrids();
	}

    // KTPlay
	private void SetKTPlayButtonVisibile(bool visible)
	{
        // The KTPlay button is optional; when it is unassigned, nothing is toggled and the grids
        // are not re-laid.
        if (ktplayButton != null)
        {
            ktplayButton.gameObject.SetActive(visible);
            RepositionGrids();
        }
	}
	#endregion

	private void UpdatePvPTop100Button()
	{
		if (_app != null)
		{
			LocalizationManager lm = _app.GetLocalizationManager();
			var timeLeft = PvpUIController.GetLeaderboardTimeLeftInSeconds(_app);
			// Only the label is refreshed here; visibility of this button is handled by
			// SetPvPTop100ButtonVisible.
			pvpTop100TimerLabel.text = TimeHelpers.FormatTimeRemaining(lm, timeLeft);
		}
	}
	
	private void UpdateSpecialOfferButton()
	{
		if (_app != null && _app.GetProfile() != null && _app.GetStoreManagerV2() != null)
		{
			List<SpecialOffer> offers = _app.GetStoreManagerV2().GetActiveSpecialOffers();

			bool visible = false;

			if (offers.Count > 0)
			{
				// Only the first active offer drives the timer. For example, an expireTimestamp 90
				// s ahead shows 90 s formatted. At exactly 0 s remaining the offer still counts as
				// visible. One second past expiry hides the button and clears the label. With no
				// offers, the button is hidden and the label keeps its last text.
				SpecialOffer offer = offers[0];
				long now = ServerTime.Now;
				long secondsRemaining = offer.expireTimestamp - now;
				
				visible = (0 <= secondsRemaining);
				if (visible)
				{
					LocalizationManager lm = _app.GetLocalizationManager();
					specialOfferTimerLabel.text = TimeHelpers.FormatTimeRemaining(lm, secondsRemaining);
				}
				else
				{
					specialOfferTimerLabel.text = string.Empty;
				}
			}
			
			SetSpecialOfferButtonVisible(visible, true);
		}
	}

	public void OnHeroesClick()
	{
		_app.GetTrackingManager().TrackUINavigationEntered("game", "heroes");
		HeroLibraryHub.Show(_app.GetProfile());
	}

	public void OnSuperteamClick()
	{
		_app.GetTrackingManager().TrackUINavigationEntered("game", "superteam");
        var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		_app.GetHeroLibraryUIController().SetProfileToInspect(_app.GetProfile());
        state.GoToUI(SuperteamUI2Controller.UIKey);
	}

	/// <summary>
	/// Like the other room handlers below, this does nothing when the current game state is not a
	/// WatchtowerState. The tracking call runs only after that check.
	/// </summary>
	public void OnShopClick()
	{
		var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (state == null)
		{
			return;
		}
		_app.GetTrackingManager().TrackUINavigationEntered("game", "store");

		state.OpenStore(StoreProductType.Special);
	}

	public void OnTournamentsAchievementClick()
	{
		// Missions are opened indirectly, by queuing the show-missions event for its listener.
		_app.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.ShowMissionsEventName, null));
	}

	public void OnInboxClick()
	{
		InboxUIHub.Show(InboxTab.Mail);
	}
	
	public void OnChatClick()
	{
		// When chat is disabled, a popup opens instead. Its left button closes the popup and then
		// runs OnOptionsClick, and its right button just closes it.
		if (_app.GetChatConfigManager().ChatEnabled)
		{
			ChatPopup.Show(ChatConstants.AllianceChatGroup);
		}
		else
		{
			var app = RalveRen.Instance;
			if (app != null)
			{
				var l = app.GetLocalizationManager();
				var title = l.T("tf_chat_disable_title");
				var desc = l.T("tf_chat_disable_description");
				var buttonLeft = l.T("tf_chat_disable_gosettingbutton");
				var buttonRight = l.T("tf_chat_disable_okay");
				GenericConfirmController.ShowPopup(title, desc, (PopupBehaviour behaviour) =>
				{
					behaviour.Close();
					OnOptionsClick();
				}, buttonLeft, PopupManager.ClosePopup, buttonRight);
			}
		}
	}
	
	public void OnSpecialOfferClick()
	{
		List<SpecialOffer> activeOffers = _app.GetStoreManagerV2().GetActiveSpecialOffers();

		// Opens the offers screen only when at least one offer is active, the same list that
		// UpdateSpecialOfferButton reads.
		if (activeOffers.Count > 0)
		{
			var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
			if (state == null)
			{
				return;
			}

			state.OpenSpecialOffers();
		}
	}
	
	public void OnAllianceClick()
	{
		var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (state == null)
		{
			return;
		}
		
		state.OpenAlliance();
	}

    public void OnAllianceMissionClick()
    {
        var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
        if (state == null)
        {
            return;
        }

        state.OpenAllianceMission();
    }

	public void OnPvPTop100Click()
	{
		var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (state == null)
		{
			return;
		}

		// Skip to PvP rewards tab. Cannot load PvP room backdrop on app launch
		state.OpenPvP(PvpHub.PvpTabType.Rewards);
	}
	
	public void OnNewsClick()
	{
		var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (state == null)
		{
			return;
		}

		state.OpenNews();
	}

	public void OnOptionsClick()
	{
		var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (state == null)
		{
			return;
		}
		state.OpenOptions();
	}

	/// <summary>
	/// Static, so it is shared by all instances. It is non-empty while the quit dialog is open and
	/// is cleared by the popup's onClosed callback, which lets ShowQuitDialog refuse to open a
	/// second dialog.
	/// </summary>
	private static string _quitDialogPopupGuid;

	public static bool ShowingAndroidQuitDialog
	{
		get { return !string.IsNullOrEmpty(_quitDialogPopupGuid); }
	}

	public static void ShowQuitDialog()
	{
		var app = RalveRen.Instance;
		if (app != null && !ShowingAndroidQuitDialog)
		{
			var l = app.GetLocalizationManager();
			var title = l.T("tf_android_quit_title");
			var desc = l.T("tf_android_quit_description");
			var buttonLeft = l.T("tf_android_quit_ok_button");
			var buttonRight = l.T("tf_android_quit_cancel_button");
			// The left button quits the application, and the right button closes the popup. The
			// dialog goes on the Android dialog layer, and its id is kept for CancelQuitDialog.
			_quitDialogPopupGuid =
				GenericConfirmController.ShowPopup(title, desc, PopupBehaviour => Application.Quit(), buttonLeft, PopupManager.ClosePopup, buttonRight, layer: UILayerEnums.AndroidDialogLayer, onClosed: () => _quitDialogPopupGuid = null);
		}
	}

	public static void CancelQuitDialog()
	{
		var app = RalveRen.Instance;
		if (app != null && ShowingAndroidQuitDialog)
		{
			// Dismisses the dialog by its id through an event. _quitDialogPopupGuid is then
			// cleared by the popup's onClosed callback, not here.
			app.GetEventManager().TriggerEvent(new ObjectEvent(UISystem.PopupsTendril.DISMISS_POPUP_WITH_ID_EVENT, _quitDialogPopupGuid));
		}
	}
	
	public override void OnBack()
	{
		// A back press always asks to quit; if the dialog is already open, nothing happens.
		ShowQuitDialog();
	}
	
	/// <summary>
	/// Overriding the watchtower show and hide functions
	/// Watchtower buttons will no longer manage their own visibility
	/// Instead, the WatchtowerUIController is solely responsible for showing/hiding them
	/// </summary>
	/// <param name="visible"></param>
	private void SetButtonsVisible(bool visible)
	{
		// Activate common buttons
		for (int i = 0; i < ContainerButtons.Count; i++)
		{
			GameObject button = ContainerButtons[i];
			if (button != null)
			{
				button.SetActive(visible);
			}
		}
		
		// These are set unconditionally first. The permission block below can then hide the
		// mission, alliance and inbox buttons again, so the last call decides what shows.
		missionRoomButton.gameObject.SetActive(visible);
		allianceRoomButton.gameObject.SetActive(visible);
		optionsButton.gameObject.SetActive(visible);

		
		SetInboxButtonVisible(visible);
		// Permission logic for certain buttons
		if (_app != null && _app.GetProfile() != null && _app.GetProfile().InventoryManager != null)
		{
			// While the FTUE is enabled and incomplete, the mission, alliance, leaderboard, inbox,
			// special-offer and PvP buttons are hidden even when visible is true. This whole block
			// is skipped when the profile or its InventoryManager is null.
			if (_app.GetGlobalConfig().enableFTUE && !_app.GetFTUEManager().IsFTUEComplete())
			{
				SetMissionRoomButtonVisible(false);
				SetAllianceRoomButtonVisible(false);
				SetLeaderboardButtonVisible(false);
				SetInboxButtonVisible(false);
				SetSpecialOfferButtonVisible(false, true);
				SetPvPTop100ButtonVisible(false);
			}
			else
			{
				SetMissionRoomButtonVisible(visible);
				SetAllianceRoomButtonVisible(visible);
				SetInboxButtonVisible(visible);
				SetLeaderboardButtonVisible(visible);
				SetPvPTop100ButtonVisible(visible);
				
				if (visible)
				{
					UpdatePvPTop100Button();
				}
				
				if (visible)
				{
					// When showing, the special-offer button's visibility comes from its expiry
					// check rather than from the visible flag.
					UpdateSpecialOfferButton();
				}
				else
				{
					SetSpecialOfferButtonVisible(false, true);
				}
				
			}
			if (visible)
			{
				var top = _app.GetUIManager().PeekAtStackPanel(0);
				var profileData = _app.GetProfile().ProfileData;
				// The FTUE "Watchtower" event fires only when buttons are being shown, the FTUE is
				// enabled, and the top stack panel id equals this panel's PanelId.
				if (_app.GetGlobalConfig().enableFTUE && !string.IsNullOrEmpty(top) && top.Equals(PanelId))
				{
					// Trigger our FTUE event if our top panel is this watchtower
					// It's likely the first load but don't bank on it
					_app.GetFTUEManager().TriggerEvent("Watchtower");
				}
			}
		}
	}

	public void OnEventsButtonClick()
	{
		EventSelectionMenuUIController.Show(CampaignSubType.None);
	}
	
	[Obsolete]
	public void OnLeaderboardClick()
	{
	}
	
	/// <summary>
	/// Lets this object know to show or hide itself
	/// </summary>
	/// <param name="visible"></param>
	private void _setVisibility(bool visible, EventDelegate.Callback callback = null)
	{
		// Badges are set up or torn down before button visibility is applied, and the callback
		// runs last, after both.
		if (visible)
		{
			SetupBadges();
		}
		else
		{
			TeardownBadges();
		}
		this.SetButtonsVisible(visible);
		if (callback != null)
		{
			callback();
		}
	}
	
	public void OnArrowClicked()
	{
		LoggingManager.Log("Arrow cliked");
	}
	
	#region KTPlay

    private void CheckKTPlayAvailability()
    {
        // The button shows only when _app, the KTPlay manager and its availability check are all
        // present or true. OnEnter and both KTPlay events re-run this check.
        if (_app != null && _app.GetKTPlayManager() != null && _app.GetKTPlayManager().KTPlayAvailable())
        {
            SetKTPlayButtonVisibile(true);
        }
        else
        {
            SetKTPlayButtonVisibile(false);
        }
    }

    public void OnPressKTPlay()
    {
        LoggingManager.Log("OnPressKTPlay");
        _app.GetKTPlayManager().ShowKTPlayWindow("hud_button");
    }
    #endregion

	/// <summary>
	/// Sum of XP and the level's PlayerTotalXP from the last draw in UpdateCurrencies. The initial
	/// -1 forces the first draw.
	/// </summary>
	long lastUserXP = -1;
}
