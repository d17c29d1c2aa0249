using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusUIHub : UIElement, IEventListener
{
	/// <summary>
	/// Carries the screen's arguments: the superteam to edit, whether a Fight button is shown, and
	/// which PvP instance or scripted battle the screen is for.
	/// </summary>
	public class VersusScreenParams
	{
		public RalveRen app;
		
		public int superteamIndex;
		public bool isBattle;
		public string pvpBattleInstanceID = string.Empty;
		public string scriptedBattleID = string.Empty;
        
        /// <summary>
        /// Sets only superteamIndex, from the profile's last-used or first valid superteam over the
        /// owned characters. app stays null and both IDs stay empty.
        /// </summary>
        public VersusScreenParams ()
        {
            this.superteamIndex = RalveRen.Instance.GetProfile ().SuperteamManager.GetLastUsedOrFirstValidSuperteam ( RalveRen.Instance.GetProfile ().CharacterManager.OwnedCharacters );
        }

        /// <summary>
        /// Each key is read only when present in args, so a missing key leaves the field at its
        /// default: false for isBattle, an empty string for the IDs.
        /// </summary>
        public VersusScreenParams ( Json.Value args )
		{
			if ( !args [ "superteamIndex" ].IsNull )
				this.superteamIndex = args [ "superteamIndex" ].AsInt;
			if ( !args [ "isBattle" ].IsNull )
				this.isBattle = args [ "isBattle" ].AsBoolean;
			if ( !args [ "pvpBattleInstanceID" ].IsNull )
				this.pvpBattleInstanceID = args [ "pvpBattleInstanceID" ].AsString;
			if ( !args [ "scriptedBattleID" ].IsNull )
				this.scriptedBattleID = args [ "scriptedBattleID" ].AsString;
			
			this.superteamIndex = RalveRen.Instance.GetProfile ().SuperteamManager.GetLastUsedOrFirstValidSuperteam ( RalveRen.Instance.GetProfile ().CharacterManager.OwnedCharacters );

			this.app = RalveRen.Instance;
		}
	}

	#region Constants
	
	/// <summary>
	/// Key of this screen. It is used in the show URL, in navigation tracking and when the screen
	/// closes itself after a battle starts.
	/// </summary>
	public static readonly string UIKey = "versus";

	/// <summary>
	/// HandleEvent listens for both names. Success closes the screen; failure hides the scrim and
	/// clears the tap guards.
	/// </summary>
	public static readonly string StartBattleSuccessEventName = "StartBattleSuccessEventName";
	public static readonly string StartBattleFailEventName = "StartBattleFailEventName";

    /// <summary>
    /// FTUE threshold. UpdateSuperteamDisplay fires the first-attack FTUE once the team holds more
    /// than this many heroes, and UpdatePickerGrid attaches the assemble highlight while it holds
    /// this many or fewer.
    /// </summary>
    private const int _maxAssignedCharactersForFTUE = 2;

    #endregion

    /// <summary>
    /// Resource name of the regular picker prefab that OnEnter loads into _pickerItemPrefab.
    /// </summary>
    private string heroPickerPrefabName = Files.heroPrefab_95;

    #region Private Members

    /// <summary>
    /// Built by Setup. Its superteamIndex changes when a team tab is clicked and is kept in range
    /// by NormalizeSuperteamIndex.
    /// </summary>
    private VersusUIHub.VersusScreenParams _params;

	public VersusPvpHub PvpHub;
	public VersusPveHub PveHub;

	public VersusTeamSynergyInfoHub TeamSynergyInfoHub;
	public VersusTeamLeaderInfoHub TeamLeaderInfoHub;
	public VersusBondsInfoHub BondsInfoHub;
	public VersusModifiersInfoHub ModifiersInfoHub;

	public UIWidget fightButtonContainer;

    public CurrencyButton fightCostButton;
	public UILabel teamPowerLabel;

	public UIScrollView scrollView;
	/// <summary>
	/// One node per team slot, indexed by slot. ShowSuperteam indexes up to
	/// config.superteamMaxHeroics, so the array needs at least that many entries.
	/// </summary>
	public UIWidget[] playerIconNodes;
    /// <summary>
    /// Same indexing as playerIconNodes. Only the first empty slot gets its highlighted node turned
    /// on.
    /// </summary>
    public UIWidget[] playerIconHighlithedNodes;
	public UIGrid heroScrollGrid;
	public UILabel noCharactersLabel;
	public UILabel PlayerName;

	/// <summary>
	/// Loaded in OnEnter before Setup runs, because Setup builds the picker grid and slot icons
	/// from these two prefabs.
	/// </summary>
	private GameObject _pickerItemPrefab;
	private GameObject _pickerLeaderItemPrefab;
	/// <summary>
	/// Indexed by team number. OnTeamClicked gives the selected tab a different sprite.
	/// </summary>
	public UIButton[] teamButtons;
	/// <summary>
	/// Each toggle carries a VersusInfoPanel component, which GetToggleButton,
	/// ToggleInfoButtonClick and CloseInfoPanels all read.
	/// </summary>
	public UIToggle[] toggleButtons;
	
	/// <summary>
	/// Set by Back or Fight so that later taps are ignored. The fight paths clear it again when the
	/// start fails.
	/// </summary>
	private bool _willTransitionStates = false;
	private bool _fightStarted = false;
	/// <summary>
	/// True between the drag-start and drag-finish callbacks of the hero list scroll view.
	/// </summary>
	private bool _isScrollingSuperheroesList = false;
	
	private UITopBarHub _topBar;
	
	/// <summary>
	/// Set once OnFightClicked has saved the superteams, so OnExit does not call UpdateSuperteams a
	/// second time.
	/// </summary>
	private bool _superTeamUpdated;
	/// <summary>
	/// Supplied by the PvP or PvE hub through SetRecommendedPowerScore. While it is 0, any
	/// non-negative power is shown without the color tag.
	/// </summary>
	private int _recommendedPowerScore;
	private VersusUIController _versusController;

	/// <summary>
	/// Derived in Setup from a non-empty PvP instance ID. It decides which hub is shown and whether
	/// PvE conditions are updated.
	/// </summary>
	private bool _isPvp;
	
	private RalveRen _app;

	private HeroRankUpController _rankUpController;

	public UILabel LeaderMoveDescription;
	public UISprite Scrim;
	public GameObject VSIcon;

    private SuperteamLayout superteamLayout;
    
    /// <summary>
    /// Affinity filter for the picker grid. Unset shows every damage type; any other value shows
    /// only characters with that type.
    /// </summary>
    private BattleManager.DamageType _damageType = BattleManager.DamageType.Unset;

    /// <summary>
    /// Indexed in the enumeration order of UIAnimationUtils.DamageTypeToSprite, so both arrays need
    /// one entry per dictionary entry.
    /// </summary>
    public UISprite[] AffinityToggle;
    public UISprite[] AffinityToggleIcon;

    #endregion

    
    
    #region UI Flow Methods
    /// <summary>
    /// Dispatches on the event name. Currency, stamina and outpost start-failure events rebuild the
    /// cost button and top bar. A success event closes the screen, and an unlock-complete event
    /// rebuilds the grid.
    /// </summary>
    public bool HandleEvent ( IEvent evt )
	{
		if ( evt.GetName ().Equals ( Profile.CurrencyChangedEventName ) 
			|| evt.GetName ().Equals (Profile.StaminaEnergyUpdatedEventName) 
			|| evt.GetName ().Equals (OutpostManager.StartBattleFailed) 
		)
		{
            this.SetupBattleButton ();
		}
		else if ( evt.GetName().Equals(StartBattleSuccessEventName))
		{
			// Removes this screen once the battle start is confirmed. The flag that blocks further
			// taps stays set.
			this._app.GetUIManager().KillLastUI(UIKey, null, false);
		}
		else if ( evt.GetName().Equals(StartBattleFailEventName))
		{
			// Hides the scrim and clears _fightStarted and _willTransitionStates, so Fight and
			// Back work again, as on the synchronous failure paths in OnFightClicked.
			this.Scrim.gameObject.SetActive(false);
			this._willTransitionStates = false;
			this._fightStarted = false;
		}
		else if ( evt.GetName().Equals(HeroPickerItemController.CharacterUnlockCompleteEvent) )
		{
            // The grid is rebuilt from scratch so that a newly unlocked character moves from an
            // unlockable picker to a regular one. UpdateSuperTeam then refreshes visibility and
            // the slots.
            PopulatePickerGrid();
            UpdateSuperTeam();
		}

		return false;
	}

	/// <summary>
	/// Pivots the hero list to the left and resets it, so the list starts at its left edge.
	/// </summary>
	public void Awake ()
	{
		this.scrollView.contentPivot = UIWidget.Pivot.Left;
		this.scrollView.ResetPosition ();
	}

	private void OnEnable ()
	{
		// Rebuilds the top bar each time the screen is enabled. This does nothing before Setup has
		// set _app.
		this.UpdateTopBar ();
	}

	private void UpdateTopBar ()
	{
		// _app stays null until Setup runs.
		if ( this._app != null )
		{
			// Removes the previous bar first, so enabling the screen again does not stack a second
			// bar.
			if ( this._topBar != null )
			{
				this._topBar.Remove ();
				this._topBar = null;
			}
			
			LocalizationManager loc = this._app.GetLocalizationManager ();
			
			// Defaults to the PvE title. When called from Setup, _params is still null, so the PvE
			// title is used until SetupBattleButton renames the bar for PvP battles.
			string name = loc.T ( "tf_versus_topbartitle_pve" );
			if ( this._params != null && !string.IsNullOrEmpty(this._params.pvpBattleInstanceID) )
				name = loc.T ( "tf_versus_topbartitle_pvp" );
			
			UITopBarHub.UITopBarParams top = new UITopBarHub.UITopBarParams
			{
				name = name,
				includeNativeShare = true
			};
			// Starts with no currencies. SetupBattleButton fills them in for battle screens.
			top.currencies = new List<string>();
			this._topBar = UITopBarHub.Show ( top );

            // Suffixes the instance name so this screen's bar can be told apart in the scene
            // hierarchy.
            this._topBar.gameObject.name += " (Versus)";
        }
	}
	
	private void OnDisable ()
	{
		// Removes the bar when the screen is disabled, so it does not outlive the screen.
		if ( this._topBar != null )
		{
			this._topBar.Remove ();
			this._topBar = null;
		}
	}
	
	/// <summary>
	/// Tracks the navigation, then encodes the parameters as query keys that match the JSON keys
	/// read by VersusScreenParams(Json.Value). isBattle is written with bool.ToString, for example
	/// "True", and empty IDs produce empty values.
	/// </summary>
	public static void Show ( VersusUIHub.VersusScreenParams param)
	{
		param.app.GetTrackingManager ().TrackUINavigationEntered ( "game", UIKey );
		param.app.GetURLHandler ().HandleURL ( string.Format ( "ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&superteamIndex={3}&isBattle={4}&pvpBattleInstanceID={5}&scriptedBattleID={6}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.DefaultScreenLayer, param.superteamIndex, param.isBattle, param.pvpBattleInstanceID, param.scriptedBattleID ) );
	}
	
	/// <summary>
	/// Prefabs are loaded before Setup because Setup instantiates them. Floaters are hidden here
	/// and shown again in OnExit. Listeners are added after Setup, and the same set is detached in
	/// OnExit.
	/// </summary>
	protected override void OnEnter ( int direction, object param )
	{
        this._pickerItemPrefab = Resources.Load(this.heroPickerPrefabName) as GameObject;
		this._pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_125) as GameObject;
		
		FloatersUIController floaters = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if ( floaters != null )
			floaters.HideAll ();
		
		this.Setup ( param );
        
        this._app.GetEventManager().AddListener(this, Profile.CurrencyChangedEventName);
        this._app.GetEventManager().AddListener(this, Profile.StaminaEnergyUpdatedEventName);
        this._app.GetEventManager().AddListener(this, OutpostManager.StartBattleFailed);
        this._app.GetEventManager().AddListener(this, StartBattleSuccessEventName);
        this._app.GetEventManager().AddListener(this, StartBattleFailEventName);
        this._app.GetEventManager().AddListener(this, HeroPickerItemController.CharacterUnlockCompleteEvent);
		
		// Subscribes method groups, so OnExit can remove the same handlers with -=.
		UIScrollView uiScrollView = base.gameObject.GetComponentInChildren<UIScrollView>();
		
		this._isScrollingSuperheroesList = false;
		uiScrollView.onDragStarted += OnStartScrollingSuperheroesList;
		uiScrollView.onDragFinished += OnFinishScrollingSuperheroesList;
	}
	
	/// <summary>
	/// Handed to the PvP or PvE hub. It stores the score and redraws the team display, so the power
	/// label's color matches the new recommendation.
	/// </summary>
	private void SetRecommendedPowerScore ( int score )
	{
		this._recommendedPowerScore = score;
		this.UpdateSuperteamDisplay ();
	}

	/// <summary>
	/// Order matters here. The local superteam copy is refreshed before any team is read,
	/// NormalizeSuperteamIndex runs before the grid is built, and _isPvp is set before
	/// UpdateSuperteamDisplay decides whether to update PvE conditions.
	/// </summary>
	public void Setup ( object param )
	{
        Json.Value p = param as Json.Value;
		DebugUtils.Assert ( !ReferenceEquals ( p, null ), "Versus UI Needs Params" );
		
		VersusUIHub.VersusScreenParams prams = new VersusScreenParams ( p );
		this._app = prams.app;
		this._app.GetProfile().SuperteamManager.UpdateLocalCopy();
		this._rankUpController = this._app.GetHeroRankUpController();
        // Runs before _params is assigned, so this first top bar always gets the PvE title.
        this.UpdateTopBar ();
		this._params = prams != null ? prams : new VersusUIHub.VersusScreenParams ();

		this.TeamSynergyInfoHub.Setup ( this._app );
		this.TeamLeaderInfoHub.Setup ( this._app );
		this.BondsInfoHub.Setup ( this._app );
		this.ModifiersInfoHub.Setup ( this._app, this._params.scriptedBattleID);

		this._versusController = this._app.GetVersusUIController ();
		
		// Needs _topBar and _params to be set. It does anything only when isBattle is true.
		this.SetupBattleButton ();
		this.SetupTeamButtons ();
		this.NormalizeSuperteamIndex ();
        this.PopulatePickerGrid();
		// setDamageType toggles. If the value is already Unset it resets to Unset, and otherwise
		// it sets Unset, so the filter always ends at Unset. It also refreshes the grid and the
		// affinity toggles.
		this.setDamageType(BattleManager.DamageType.Unset);
		
		this._isPvp = !string.IsNullOrEmpty ( this._params.pvpBattleInstanceID );

		// The player's name is shown only for PvP.
		this.PlayerName.text = (this._isPvp)? this._app.GetProfile().ProfileData.Name : string.Empty;
		if ( this._isPvp )
		{
            this.VSIcon.SetActive(true);
            this.PvpHub.Setup ( this._app, this._params, this.SetRecommendedPowerScore );
			this.PveHub.gameObject.SetActive ( false );
			// The Modifiers toggle is hidden in PvP. In PvE it is shown only when the scripted
			// battle has conditions.
			this.GetToggleButton ( VersusInfoPanel.InfoPanelType.Modifiers ).gameObject.SetActive ( false );
		}
		else
		{
            this.VSIcon.SetActive(false);
            this.PveHub.Setup ( this._app, this._params, this.SetRecommendedPowerScore );
            // Only show conditions if there is any
            if (this._versusController.hasConditions(this._params.scriptedBattleID))
            {
                this.GetToggleButton(VersusInfoPanel.InfoPanelType.Modifiers).gameObject.SetActive(true);
            }
            else
            {
                this.GetToggleButton(VersusInfoPanel.InfoPanelType.Modifiers).gameObject.SetActive(false);
            }
            this.PvpHub.gameObject.SetActive ( false );
		}
		
		this.UpdateSuperteamDisplay ();
        this.CloseInfoPanels();
        // The index equals the current one here, so OnTeamClicked changes no team and only sets
        // the tab sprites.
        this.OnTeamClicked ( this._params.superteamIndex );
	}
	
	/// <summary>
	/// Clears each tab's click list before adding a new handler, so repeated Setup calls do not
	/// stack handlers. A null entry is logged and skipped.
	/// </summary>
	private void SetupTeamButtons ()
	{
		for ( int i = 0; i < this.teamButtons.Length; ++i )
		{
			if ( this.teamButtons[ i ] != null )
			{
				this.teamButtons [ i ].onClick.Clear ();
				// Copies the loop index. Without the copy every closure would share i and see its
				// final value.
				var x = i;
				this.teamButtons [ i ].onClick.Add ( new EventDelegate ( delegate () 
				{
					this.OnTeamClicked ( x );
				} ) );
			}
			else
				LoggingManager.LogError ( "VersusUIHub: (SetupTeamButtons) Empty button" );
		}
	}
	
	/// <summary>
	/// Only battle screens get a cost. The prototype comes from the scripted ID; when a PvP
	/// instance is found, it is replaced by that instance's scripted battle. The top bar shows
	/// Stamina for PvP or the battle's own currencies for PvE, and is rebuilt with its existing
	/// list when neither ID is set.
	/// </summary>
	private void SetupBattleButton ()
	{
		if ( this._app != null && this._params != null && this._params.isBattle )
		{
			ScriptedBattlePrototype battleProto = null;
			if ( !string.IsNullOrEmpty ( this._params.scriptedBattleID ) )
			{
				battleProto = this._app.GetProtoDB ().GetPrototype<ScriptedBattlePrototype> ( this._params.scriptedBattleID );
			}
			
			BattleInstance instance = null;
			if ( !string.IsNullOrEmpty ( this._params.pvpBattleInstanceID ) )
			{
				instance = this._app.GetPvpUIController ().GetBattleInstanceById ( this._params.pvpBattleInstanceID );
				if ( instance != null )
					battleProto = this._app.GetProtoDB ().GetPrototype<ScriptedBattlePrototype> ( instance.ScriptedBattle );
			}
			
			// The list drives both the top-bar currencies and the Fight button cost.
			List<Currency> currency = Helpers.GetBattleCost ( battleProto, instance );
			
			if ( this._topBar != null )
			{
				UITopBarHub.UITopBarParams topBarParams = this._topBar.Params;
				if ( topBarParams != null )
				{
					if ( !string.IsNullOrEmpty(this._params.pvpBattleInstanceID) )
					{
						topBarParams.name = this._app.GetLocalizationManager().T( "tf_versus_topbartitle_pvp" );
						topBarParams.currencies = new List<string>(){ "Stamina" };
					}
					else if ( !string.IsNullOrEmpty(this._params.scriptedBattleID) )
					{
						topBarParams.name = this._app.GetLocalizationManager().T( "tf_versus_topbartitle_pve" );
						topBarParams.currencies = new List<string>();
						// Add the battle's currencies to the top bar
						foreach (Currency anyCurrency in currency)
						{
							topBarParams.currencies.Add(anyCurrency.Type);
						}
					}
					// Runs even when neither ID is set, in which case the bar is rebuilt with its
					// current name and currencies.
					this._topBar.RebuildCurrencies ( this._app, topBarParams );
				}
			}
			
            // Append sold item tracking information about this battle
            string st1 = String.Empty;
            string item = String.Empty;
            // Tracking fields: a PvP instance gives its matchmaking band, a scripted battle gives
            // its prototype ID, and with neither both stay empty.
            if (instance != null)
            {
                st1 = TrackingManager.st1Pvp;
                item = instance.MatchmakingBand;
            }
            else if (battleProto != null)
            {
                st1 = TrackingManager.st1Battle;
                item = battleProto.ProtoID;
            }

            // Fight button
            if ( this.fightCostButton != null)
				this.fightCostButton.UpdateCurrency ( currency, this._app.GetLocalizationManager ().T ( "tf_battle" ), st1, item);
			
			// Clears _fightStarted, as do the failure paths of OnFightClicked and the
			// StartBattleFailEventName handler. It is only reached when isBattle is set.
			this._fightStarted = false;
		}
	}

    /// <summary>
    /// If Fight has not already saved the teams, UpdateSuperteams stores the edits made on this
    /// screen. Every listener added in OnEnter is detached, and the hub that Setup activated is
    /// torn down, chosen by the same PvP ID test.
    /// </summary>
    protected override void OnExit ( int direction )
	{
		base.OnExit ( direction );
		
		if ( this._app != null )
		{
            if (!this._superTeamUpdated  && this._app.GetProfile() != null && this._app.GetProfile().SuperteamManager != null)
            {
                this._app.GetProfile().SuperteamManager.UpdateSuperteams();
            }

			this._app.GetTrackingManager().SuperteamUIControllerDeActive();
			this._app.GetEventManager().DetachListener(this, OutpostManager.StartBattleFailed);
			this._app.GetEventManager().DetachListener(this, Profile.CurrencyChangedEventName);
			this._app.GetEventManager().DetachListener(this, Profile.StaminaEnergyUpdatedEventName);
			this._app.GetEventManager().DetachListener(this, StartBattleSuccessEventName);
			this._app.GetEventManager().DetachListener(this, StartBattleFailEventName);
			this._app.GetEventManager().DetachListener(this, HeroPickerItemController.CharacterUnlockCompleteEvent);
		}
		
		FloatersUIController floaters = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if ( floaters != null )
			floaters.ShowAll ();
		
		// Reads _params directly, so OnExit expects Setup to have run.
		if ( !string.IsNullOrEmpty ( this._params.pvpBattleInstanceID ) )
			this.PvpHub.Teardown ();
		else
			this.PveHub.Teardown ();
		
		UIScrollView uiScrollView = base.gameObject.GetComponentInChildren<UIScrollView>();
		uiScrollView.onDragStarted -= OnStartScrollingSuperheroesList;
		uiScrollView.onDragFinished -= OnFinishScrollingSuperheroesList;
	}

	#endregion

	#region Superteam Modifications
	/// <summary>
	/// Redraws the power label, shows the Fight container only for battle screens, and rebuilds the
	/// slot icons. It runs on every team change, power update and grid refresh.
	/// </summary>
	private void UpdateSuperteamDisplay ()
	{
		Profile profile = this._app.GetProfile ();
		SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex ( this._params.superteamIndex );
		
		this.UpdateSuperteamLabelPowerLabel ( profile, superteam.Name, superteam );
		
		this.fightButtonContainer.gameObject.SetActive ( this._params.isBattle );
		
		this.ShowSuperteam ( superteam );
		
		if (this._app.GetGlobalConfig().enableFTUE)
		{
			int numHeroes = GetNumCharactersInCurrentSuperteam();
			// For example, 3 heroes exceed the threshold of 2. With the Campaign flag unseen, the
			// temp flag is marked and FirstAttackView is triggered, and this repeats on each
			// redraw until the flag is seen.
			bool isFirstTimeFilling = numHeroes > _maxAssignedCharactersForFTUE;
			
			if (isFirstTimeFilling  && !profile.ProfileData.HasSeen(FTUESeenFlags.Campaign))
			{
				profile.ProfileData.TryMarkAsTempSeen("FTUE_ClickAttackButtonFirstBattle", _app.GetTrackingManager());
				_app.GetFTUEManager().TriggerEvent("FirstAttackView");
			}
		}
	}

	/// <summary>
	/// Counts the active characters of the team selected in _params.
	/// </summary>
	private int GetNumCharactersInCurrentSuperteam()
	{
		Profile profile = _app.GetProfile();
		SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex ( this._params.superteamIndex );
		return superteam.GetActiveCharacterCount();
	}
	
	/// <summary>
	/// Power is computed against the owned characters. For example, power 4200 against a
	/// recommendation of 5000 gets the color tag prefix, and 5000 against 5000 does not. The
	/// localized string receives the pairs "1"=name and "2"=formatted power.
	/// </summary>
	private void UpdateSuperteamLabelPowerLabel(Profile profile, string name, SuperteamInstance superteam)
	{
		int power = superteam.GetPower( profile.CharacterManager.OwnedCharacters);
		string numberFormatString = null;
		if (power >= this._recommendedPowerScore)
		{
			numberFormatString = power.ToString ( Files.StandardNumberFormat, LocalizationManager.currentCulture );
		}
		else
		{
			numberFormatString = "[FF0000]" + power.ToString ( Files.StandardNumberFormat, LocalizationManager.currentCulture );
		}
		this.teamPowerLabel.text = this._app.GetLocalizationManager().T ( "tf_versus_exp", new string[]{ "1", name, "2", numberFormatString} );
	}
	
	/// <summary>
	/// The team switches only when paging is on, teamNum is below TeamsTotal, and it differs from
	/// the current team. It then stores the index as last used, refreshes the grid and slots, and
	/// broadcasts the new index. Tab sprites are set on every call.
	/// </summary>
	public void OnTeamClicked ( int teamNum )
	{
		Profile profile = this._app.GetProfile ();
		if ( paging && teamNum < profile.SuperteamManager.TeamsTotal && this._params.superteamIndex != teamNum )
		{
			this._params.superteamIndex = teamNum;
			this.NormalizeSuperteamIndex ();
			this.UpdateSuperTeam ();
			this._app.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIController.UpdateCurrentSuperteamIndexEvent, teamNum));
		}
		
		for ( int i = 0; i < this.teamButtons.Length; ++i )
		{
			this.teamButtons [ i ].SetSpriteName ( i == teamNum ? "tab_selected_Versus" : "tab_default_Versus" );
		}
	}
	
	/// <summary>
	/// A negative index counts from the end, and the modulo wraps large values. With TeamsTotal 3,
	/// -1 becomes 2 and 4 becomes 1. With 0 teams, Max(…, 1) avoids a division by zero and any
	/// index from -1 up ends at 0. The result is stored as the last used team.
	/// </summary>
	private void NormalizeSuperteamIndex ()
	{
		if ( this._params.superteamIndex < 0 )
			this._params.superteamIndex = this._app.GetProfile ().SuperteamManager.TeamsTotal + this._params.superteamIndex;
		this._params.superteamIndex = this._params.superteamIndex % Mathf.Max ( this._app.GetProfile ().SuperteamManager.TeamsTotal, 1 );
		this._app.GetProfile ().SuperteamManager.SetLastUsedSuperteamIndex ( this._params.superteamIndex );
	}
	
	
	
	
	/// <summary>
	/// Sets the guard before calling GoBackBy, so a second tap during the transition returns early.
	/// The guard is not cleared here.
	/// </summary>
	public void OnBackClicked ()
	{
		if ( this._willTransitionStates )
			return;

		this._willTransitionStates = true;

		this._app.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack);
	}

	/// <summary>
	/// The platform back action takes the same guarded path as the Back button.
	/// </summary>
	public override void OnBack ()
	{
		this.OnBackClicked ();
	}
    
    public delegate void BackButtonCB ();
    public delegate void OnExitTask ();
    
    /// <summary>
    /// Acts only when the character is in the current team. UpdateSuperTeam is passed to the remove
    /// call, the remove sound plays, and the character-change event is broadcast.
    /// </summary>
    public void OnRemoveHeroFromSuperTeam ( string characterID )
    {
        Profile profile = this._app.GetProfile ();
        SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex ( this._params.superteamIndex );

        if (superteam.ContainsCharacter(characterID))
        {
            profile.SuperteamManager.RemoveCharacterFromSuperteam(this._params.superteamIndex, characterID, UpdateSuperTeam);
            _app.GetUISoundManager().PlaySound("RemoveCharacter");
            
            this._app.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIController.UpdateSuperteamCharacterEvent, null));
        }
    }

	/// <summary>
	/// Without a grid there is nothing to refresh. Picker visibility is updated first, then the
	/// slots and power label.
	/// </summary>
	public void UpdateSuperTeam()
	{
        if (heroScrollGrid == null)
		{
            return;
		}

        UpdatePickerGrid();

		this.UpdateSuperteamDisplay ();
	}

	/// <summary>
	/// Scans slots from 0 for the first one that lies past the end of the hero list or holds an
	/// empty string, and stops after the first add. For heroes ["a","","c"], slot 1 is used; for
	/// ["a","b"], slot 2 is used. A character already in the team is never added.
	/// </summary>
	private void OnAddHeroToSuperTeam( HeroPickerItemController.HeroPickerOnClickData data)
    {
		Profile profile = this._app.GetProfile ();
		SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex ( this._params.superteamIndex );
		
		bool added = false;
		int leaderIndex = _app.GetGlobalConfig().slotSignificanceTeamLeader;
		List<string> characters = superteam.Heroes;
		for ( int i = 0; i < SuperteamManager.CharactersPerSuperteam && added == false; ++i )
		{
			if ( i >= characters.Count || characters [ i ] == string.Empty )
			{				
				if ( superteam.GetIndexForCharacter ( data.CharacterID ) == -1 )
				{
					profile.SuperteamManager.AddCharacterToSuperteam ( this._params.superteamIndex, i, data.CharacterID, null );
					// Slot index equal to config.slotSignificanceTeamLeader plays the lead-slot
					// sound.
					string sound = i == leaderIndex ?  "AddCharacterToLeadSlot" : "AddCharacterToNormalSlot";
					_app.GetUISoundManager().PlaySound(sound);
					added = true;
				}
			}
		}

		// Broadcasts the change and refreshes only after an actual add, so taps on a full team or
		// on a duplicate change nothing.
		if ( added )
        {
			this._app.GetEventManager ().TriggerEvent ( new ObjectEvent ( VersusUIController.UpdateSuperteamCharacterEvent, null ) );
            UpdateSuperTeam();
        }
	}

    private void OnFinishScrollingSuperheroesList()
    {
        this._isScrollingSuperheroesList = false;
    }

    private void OnStartScrollingSuperheroesList()
    {
        this._isScrollingSuperheroesList = true;
    }

	/// <summary>
	/// Ordering tiers: the FTUE swap prototype comes first during that step, then unlockable,
	/// meeting requirements, owned, only-buff and neutral-buff characters ahead of the rest. When
	/// both are unlockable, fewer missing shards comes first. Otherwise higher power comes first,
	/// with names ascending on a tie.
	/// </summary>
	private int SortCharacter(CharacterInstance x, CharacterInstance y)
	{
		
		if (this._app.GetGlobalConfig().enableFTUE)
		{
			ProfileData profileData = this._app.GetProfile().ProfileData;
			
			// Only between the unlock step and the swap end step does the hard-coded prototype ID
			// sort to the front.
			if (profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded) && !profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd))
			{
				
				if (x.ProtoID == "proto_sinestro_s")
				{
					return -1;
				}
				
				if (y.ProtoID == "proto_sinestro_s")
				{
					return 1;
				}
			}
		}
		if (this._rankUpController.CanUnlockCharacter(x.ProtoID, this._app.GetProfile()))
		{
			if (!this._rankUpController.CanUnlockCharacter(y.ProtoID, this._app.GetProfile()))
			{
				return -1;
			}
		}
		else if (this._rankUpController.CanUnlockCharacter(y.ProtoID, this._app.GetProfile()))
		{
			return 1;
		}
		
		if (this._versusController.CharacterMeetsRequirements(x, this._params.scriptedBattleID))
		{
			if (!this._versusController.CharacterMeetsRequirements(y, this._params.scriptedBattleID))
			{
				return -1;
			}
		}
		else if (this._versusController.CharacterMeetsRequirements(y, this._params.scriptedBattleID))
		{
			return 1;
		}
		
		if (this._app.GetProfile().CharacterManager.OwnsCharacter(x.ProtoID))
		{
			if (!this._app.GetProfile().CharacterManager.OwnsCharacter(y.ProtoID))
			{
				return -1;
			}
		}
		else if (this._app.GetProfile().CharacterManager.OwnsCharacter(y.ProtoID))
		{
			return 1;
		}
		
		if (this._versusController.HasOnlyBuff(x, this._params.scriptedBattleID))
		{
			if (!this._versusController.HasOnlyBuff(y, this._params.scriptedBattleID))
			{
				return -1;
			}
		}
		else if (this._versusController.HasOnlyBuff(y, this._params.scriptedBattleID))
		{
			return 1;
		}
		
		if (this._versusController.HasNeutralBuff(x, this._params.scriptedBattleID))
		{
			if (!this._versusController.HasNeutralBuff(y, this._params.scriptedBattleID))
			{
				return -1;
			}
		}
		else if (this._versusController.HasNeutralBuff(y, this._params.scriptedBattleID))
		{
			return 1;
		}
		
		// Both unlockable: for example, A needs 50 and has 40 (10 missing) while B needs 30 and
		// has 10 (20 missing), so A sorts first.
		if (this._rankUpController.CanUnlockCharacter(x.ProtoID, this._app.GetProfile()) && this._rankUpController.CanUnlockCharacter(y.ProtoID, this._app.GetProfile()))
		{
			int neededShardsA = this._rankUpController.GetMaximumShards ( x.ProtoID, this._app.GetProfile() );
			int currentShardsA = this._rankUpController.GetCurrentShards ( x.ProtoID, this._app.GetProfile() );
			
			int neededShardsB = this._rankUpController.GetMaximumShards ( y.ProtoID, this._app.GetProfile() );
			int currentShardsB = this._rankUpController.GetCurrentShards ( y.ProtoID, this._app.GetProfile() );
			
			return (neededShardsA - currentShardsA).CompareTo(neededShardsB - currentShardsB);
		}
		
		// y minus x gives a descending order: powers 900 for x and 1200 for y give 300, so x goes
		// after y.
		int power = (y.GetPower ()) - (x.GetPower ());
		if (power == 0)
			power = x.GetName ().CompareTo (y.GetName ());
		return power;
	}

	/// <summary>
	/// Instantiates under the grid and binds the picker's drag to the given scroll view, so
	/// dragging a picker scrolls the list. The shard bar is removed.
	/// </summary>
	private HeroPickerItemController CreateHeroPicker(CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController heroPicker = null;
		heroPicker = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerItemPrefab, heroScrollGrid);
		heroPicker.Setup(base.gameObject, c,false,false, true);
		heroPicker.drag.scrollView = scrollView;
		heroPicker.gameObject.transform.parent = heroScrollGrid.gameObject.transform;
		heroPicker.RemoveShardBar();

		return heroPicker;
	}

	/// <summary>
	/// Builds a picker only when the character is not in the current team and matches the damage
	/// filter; otherwise it returns null, which AddBuffDebuffArrows skips. Its hold callbacks are
	/// empty, so a tap adds nothing here.
	/// </summary>
	private HeroPickerItemController CreateUnlockableCharacterPicker(GlobalConfigManager config, CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController toRank = null;

		if (!this._app.GetProfile().SuperteamManager.IsCharacterInSuperteam(c.GetID(), this._params.superteamIndex))
		{

			if (this._damageType == BattleManager.DamageType.Unset || c.GetDamageType() == this._damageType)
			{
				toRank = CreateHeroPicker(c, scrollView);

				HoldButtonElement hb = NGUITools.AddMissingComponent<HoldButtonElement>(toRank.gameObject);
				if (hb != null)
				{
					HoldButtonElement.HoldCallback onPressStart = delegate {
	
					};

					HoldButtonElement.HoldCallback onReleaseInPlace = null;

					hb.RegisterHoldCallback(config.touchHoldTime, null, onPressStart, null, onReleaseInPlace );
				}

				// Any created picker means the list is not empty.
				noCharactersLabel.gameObject.SetActive (false);
			}
		}

		return toRank;
	}

	/// <summary>
	/// Always builds a picker. It is desaturated when the character is locked or fails the battle
	/// criteria, and only an unlocked character that meets them gets a release action that adds it
	/// to the team.
	/// </summary>
	private HeroPickerItemController CreateCharacterPicker(GlobalConfigManager config, ProfileData profileData, CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController picker = null;
		bool meetRequirements = this._versusController.CharacterMeetsCriteria(c, this._params.scriptedBattleID);
		
		picker = CreateHeroPicker(c, scrollView);
        
        picker.SetDesaturated(!c.IsUnlocked() || !meetRequirements);
		
		HoldButtonElement hb = NGUITools.AddMissingComponent<HoldButtonElement>(picker.gameObject);
		if (hb != null)
		{
			// Captured once, so the closure does not keep a reference to the CharacterInstance.
			string characterID = c.GetID ();

			HoldButtonElement.HoldCallback onPressStart = delegate {
			};

			HoldButtonElement.HoldCallback onReleaseInPlace = null;

			if (c.IsUnlocked() && meetRequirements)
			{
				onReleaseInPlace = delegate
				{
				    
					HeroPickerItemController.HeroPickerOnClickData data = new HeroPickerItemController.HeroPickerOnClickData();
					data.CharacterID = characterID;
					data.JustUnlocked = false;
					this.OnAddHeroToSuperTeam ( data );
				};
			}

			hb.RegisterHoldCallback(config.touchHoldTime, null, onPressStart, null, onReleaseInPlace );
		}

		return picker;
	}

	/// <summary>
	/// The highlight click presses the picker's icon, and generateHeroPickerFTUEParams points that
	/// icon at OnAddHeroToSuperTeam. An empty team also shows the assemble popup; otherwise any
	/// open popup is closed.
	/// </summary>
	public void AttachFTUEHighlight(HeroPickerItemController heroPicker)
	{
		System.Action callback = ( ) => {
			heroPicker.OnIconClicked();
		};
		
		UIHighlightControllerParams param = generateHeroPickerFTUEParams(heroPicker, callback);
		
		// CHECK IF WE HAVE NO CHARACTERS, AND SHOW THE POPUP.
		if (GetNumCharactersInCurrentSuperteam() < 1)
		{
			ImportantFTUEUIController.Show(
				this._app.GetLocalizationManager().T("ftue_popupwindow_assemble_team"),
				UIWidget.Pivot.Center, UILayerEnums.ConfirmationLayer);
		}
		else
		{
			_app.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup, null));
		}
		
		this._app.GetUIManager().MakeHighlightCurrent((int)UILayerEnums.OverlayLayers, UIHighlightController.UIKey, param);
	}
	
	/// <summary>
	/// Holds the regular pickers built by the latest PopulatePickerGrid, which UpdatePickerGrid
	/// revisits on every refresh.
	/// </summary>
	public List<HeroPickerItemController> _heroPickerList = new List<HeroPickerItemController>();
	/// <summary>
	/// Gate checked by OnTeamClicked. While it is false, tab clicks only update the sprites.
	/// </summary>
	public bool paging = true;


	/// <summary>
	/// Destroys the previous pickers and shows the empty label until some picker is kept visible.
	/// Owned characters are copied into a new list, so removing restricted ones leaves the
	/// profile's list unchanged. Battle-allowed characters that are not owned and unlockable
	/// characters are then added, and the list is sorted with SortCharacter.
	/// </summary>
	public void PopulatePickerGrid(HeroPickerItemController.HeroPickerOnClickData data = null)
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(heroScrollGrid.transform);
		_heroPickerList.Clear();
		UIScrollView scrollView = base.gameObject.GetComponentInChildren<UIScrollView>();
        this.noCharactersLabel.gameObject.SetActive(true);
        GlobalConfigManager config = _app.GetGlobalConfig();
        ProfileData profileData = _app.GetProfile().ProfileData;

        List<CharacterInstance> characters = new List<CharacterInstance>(_app.GetProfile().CharacterManager.OwnedCharacters);
        RemoveRestrictedCharacters(characters);
        AddNotOwnedCharacters(characters);
        AddUnlockableCharacters(characters);
        characters.Sort(SortCharacter);

		for (int i = 0, max = characters.Count; i < max; ++i)
		{
			CharacterInstance character = characters [ i ];
            HeroPickerItemController createdPicker = null;
            // Unlockable characters get the reduced picker that has no add action.
            if (_rankUpController.CanUnlockCharacter(character.ProtoID, _app.GetProfile()))
            {
                createdPicker = CreateUnlockableCharacterPicker(config, character, scrollView);
            }
            else
            {
                createdPicker = CreateCharacterPicker(config, profileData, character, scrollView);
                // Only regular pickers are tracked. Unlockable pickers are already filtered when
                // they are created and are never revisited by UpdatePickerGrid. The list is
                // cleared above, so it holds only the pickers of this populate.
                _heroPickerList.Add(createdPicker);
            }

            // Receives null for an unlockable picker that was filtered out, and then does nothing.
            this.AddBuffDebuffArrows(character,createdPicker);
		}
        
		// Applies the team and damage filters and repositions the grid.
		UpdatePickerGrid();
	}

	/// <summary>
	/// Shows a tracked picker only if its character is not in the current team and matches the
	/// damage filter, and hides it otherwise. The two FTUE branches attach highlights to visible
	/// pickers. The grid is then repositioned and the scroll bounds recomputed.
	/// </summary>
	public void UpdatePickerGrid()
	{

		for (int i = _heroPickerList.Count -1; i >= 0; --i)
		{
			if (this._heroPickerList[i] != null)
			{
				CharacterInstance c = this._app.GetProfile().CharacterManager.GetCharacterByProtoId(this._heroPickerList[i].GetCharacterPrototypeID());

				if (!this._app.GetProfile().SuperteamManager.IsCharacterInSuperteam(c.GetID(), this._params.superteamIndex) && (this._damageType == BattleManager.DamageType.Unset || c.GetDamageType() == this._damageType))
				{

					this._heroPickerList[i].gameObject.SetActive(true);

				

					GlobalConfigManager config = _app.GetGlobalConfig();
					bool enableFTUE = config.enableFTUE;
					ProfileData profileData = _app.GetProfile().ProfileData;

					// Swap step of the FTUE. While the team has a free slot and the swap step is
					// in progress, the callback marks the swap as seen, presses the picker, and
					// closes the popup.
					if (enableFTUE && this._heroPickerList[i].GetCharacterPrototypeID() == "proto_sinestro_s")
					{
				
				
						HeroPickerItemController sinestroPicker = this._heroPickerList[i];
				
						if (GetNumCharactersInCurrentSuperteam() < config.superteamMaxHeroics && profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded) && !profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd))
						{
							System.Action callback = ( ) => {
								profileData.TryMarkAsSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd, _app.GetTrackingManager(), null, null);
								sinestroPicker.OnIconClicked();
								_app.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup, null));
							};
						
						
							UIHighlightControllerParams param = generateHeroPickerFTUEParams(sinestroPicker, callback);
							param.arrowOrientation = UIHighlightArrowOrientation.Top;
						
						
							ImportantFTUEUIController.Show(
								this._app.GetLocalizationManager().T("ftue_popupwindow_assemble_team"),
								UIWidget.Pivot.Center, UILayerEnums.ConfirmationLayer);
						
							profileData.TryMarkAsTempSeen("FTUE_AddHeroAfterSwap", _app.GetTrackingManager());
						
							this._app.GetUIManager().MakeHighlightCurrent((int)UILayerEnums.OverlayLayers, UIHighlightController.UIKey, param);
						}
					}
					else if (enableFTUE && !this._app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.Campaign) && GetNumCharactersInCurrentSuperteam() <= _maxAssignedCharactersForFTUE)
					{
						AttachFTUEHighlight(this._heroPickerList[i]);
					}
					// Any visible picker hides the empty label. This loop never shows the label
					// again; only PopulatePickerGrid does.
					this.noCharactersLabel.gameObject.SetActive(false);
				}
				else
				{
					this._heroPickerList[i].gameObject.SetActive(false);
				}
			}
		}
		
		// Forces the grid to lay out now, then recomputes the scroll bounds, because pickers were
		// shown or hidden.
		this.heroScrollGrid.repositionNow = true;
		this.heroScrollGrid.Reposition ();
		
		this.scrollView.InvalidateBounds ();
		this.scrollView.Scroll(-0.001f);
	}

    /// <summary>
    /// Scans the battle modifiers affecting the character. Buff and Debuff both present gives
    /// UpAndDown, one of them gives Up or Down, and neither leaves the arrow untouched.
    /// </summary>
    private void AddBuffDebuffArrows(CharacterInstance c, HeroPickerItemController heroPicker)
    {
        if (heroPicker == null)
        {
            return;
        }

        List<IStatusEffect> modifiers = this._app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(c, this._params.scriptedBattleID);
        bool hasBuff = false;
        bool hasDebuff = false;
        for (int j = 0; j < modifiers.Count; j++)
        {
            if (modifiers[j].GetTag() == CombatAbility.StatusEffectTagType.Buff)
            {
                hasBuff = true;
            }
            else if (modifiers[j].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
            {
                hasDebuff = true;
            }
        }
        if (hasBuff && hasDebuff)
        {
            heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.UpAndDown);
        }
        else if (hasBuff)
        {
            heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Up);
        }
        else if (hasDebuff)
        {
            heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Down);
        }
    }

    /// <summary>
    /// Adds each unlockable prototype's character that passes the battle restrictions.
    /// AddNotOwnedCharacters skips unlockable IDs, so the two methods never add the same ID.
    /// </summary>
    public void AddUnlockableCharacters(List<CharacterInstance> characters)
    {
        // Add unlockable characters "on top"
        List<CharacterPrototype> unlockableProtos = this._rankUpController.GetUnlockableProtos();
        for (int i = 0; i < unlockableProtos.Count; ++i)
        {
            CharacterInstance unlockableCharacter = this._app.GetProfile().CharacterManager.GetCharacterByProtoId(unlockableProtos[i].ProtoID);
            if (this._versusController.CharacterMeetsRestrictions(unlockableCharacter, this._params.scriptedBattleID))
            {
                characters.Add(unlockableCharacter);
            }
        }
    }

    /// <summary>
    /// Owned and unlockable IDs are skipped, leaving only allowed characters the player cannot
    /// otherwise pick.
    /// </summary>
    public void AddNotOwnedCharacters(List<CharacterInstance> characters)
    {
        // Add all characters that this battle allows
        List<string> allowedIDs = this._versusController.GetAllowedCharactersIDForBattle(this._params.scriptedBattleID);
        Profile profile = this._app.GetProfile();
        for (int i = 0; i < allowedIDs.Count; ++i)
        {
            // Make sure this character is not already in the player collection and not unlockable
            if (!profile.CharacterManager.OwnsCharacter(allowedIDs[i]) && !this._rankUpController.CanUnlockCharacter(allowedIDs[i], profile))
            {
                characters.Add(profile.CharacterManager.GetCharacterByProtoId(allowedIDs[i]));
            }
        }
    }

    /// <summary>
    /// Iterates backwards, so RemoveAt does not shift entries that have not been visited yet.
    /// </summary>
    public void RemoveRestrictedCharacters(List<CharacterInstance> characters)
    {
        for (int i = characters.Count - 1; i >= 0; --i)
        {
            if (!this._versusController.CharacterMeetsRestrictions(characters[i], this._params.scriptedBattleID))
            {
                characters.RemoveAt(i);
            }
        }
    }
	
	/// <summary>
	/// Each press first saves the superteams and records that this was done. A team whose
	/// characters all resolve to null against the owned list gets the empty-team popup, and a team
	/// that fails requirements gets a popup naming what is missing. Otherwise the PvP or PvE start
	/// runs.
	/// </summary>
	public void OnFightClicked ()
	{
		if ( this._fightStarted )
			return;
	
		if ( this._willTransitionStates )
			return;
		
		Profile profile = this._app.GetProfile ();
        profile.SuperteamManager.UpdateSuperteams();
		this._superTeamUpdated = true;
		
		SuperteamInstance superteam = profile.SuperteamManager.GetSuperteamInstanceByIndex ( this._params.superteamIndex );
		List<CharacterInstance> chars = superteam.GetCharacters ( profile.CharacterManager.OwnedCharacters );
		
		bool IsEmpty = true;
		
		// Stops at the first owned character found, because one is enough for the team to count as
		// not empty.
		for ( int i = 0, max = chars.Count; i < max; ++i )
		{
			CharacterInstance profChar = chars [ i ];
			if ( profChar != null )
			{
				IsEmpty = false;
                break;
			}
		}
		
		if ( IsEmpty)
		{
			LocalizationManager lm = _app.GetLocalizationManager ();
			Helpers.QueueBasicPopup ( lm.T ( "tf_superteam_error_title" ), lm.T ( "tf_superteam_error" ), null, null);
		}
		else if ( !this._versusController.isFillingRequirementsAndRestrictions ( this._params.scriptedBattleID, this._params.superteamIndex ) )
		{
			LocalizationManager lm = _app.GetLocalizationManager ();
			Helpers.QueueBasicPopup ( lm.T ( "tf_superteam_error_requirement_title" ), lm.T ( "tf_superteam_requirement_error", new string[]{"requirement", this._versusController.GetTextRequirementMissing ( this._params.scriptedBattleID, this._params.superteamIndex )} ), null, null);
		}
		else
		{
			if (this._params.pvpBattleInstanceID != string.Empty)
			{
				// Both flags are set before the start call so a second tap cannot start it again.
				// They are cleared when the start returns false right away, or when the server
				// refuses it (StartBattleFailEventName).
				this._willTransitionStates = true;
				this._fightStarted = true;
				
				if ( this._app.GetPvpUIController ().StartPvpBattle ( this._params.superteamIndex, this._params.pvpBattleInstanceID ) )
				{
					this.Scrim.gameObject.SetActive ( true );
				}
				else
				{
					this._willTransitionStates = false;
					this._fightStarted = false;
				}
			}
			else
			{
				// Same guard as the PvP path: the flags are set before the start call and cleared
				// when it returns false.
				this._willTransitionStates = true;
				this._fightStarted = true;
				
				bool startedBattle = profile.OutpostManager.StartPvEFight(this._params.scriptedBattleID, this._params.superteamIndex);
				if ( startedBattle )
				{
					// The scrim stays up until the success event closes the screen or the fail
					// event hides it.
					this.Scrim.gameObject.SetActive ( true );
				}
				else
				{
					this._willTransitionStates = false;
					this._fightStarted = false;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds a slot's picker only when the slot has none or holds a different prototype, so
	/// unchanged slots keep their objects and arrows. insertedCharacters holds null for empty slots
	/// and is passed whole to the info hubs.
	/// </summary>
	public void ShowSuperteam ( SuperteamInstance superteam )
	{
        if (this._app == null)
		{
            return;
		}

        Profile profile = this._app.GetProfile();
		List<CharacterInstance> allCharacters = profile.CharacterManager.OwnedCharacters;
        
        GlobalConfigManager config = _app.GetGlobalConfig();
        bool hasShownHighlight = false;

        CharacterInstance[] insertedCharacters = new CharacterInstance[config.superteamMaxHeroics];

        for (int i = 0; i < config.superteamMaxHeroics; i++)
		{
			CharacterInstance character = null;
			// A hero list shorter than superteamMaxHeroics leaves the remaining slots null.
			if ( superteam.Heroes.Count > i )
			{
				string characterId = superteam.Heroes [ i ];
				character = CharacterManager.GetCharacterById ( characterId, allCharacters );
			}

			insertedCharacters[i] = character;

            if (character != null)
			{
				HeroPickerItemController picker = playerIconNodes[i].gameObject.GetComponentInChildren<HeroPickerItemController>();
				if (picker == null || character.ProtoID != picker.GetCharacterPrototypeID() )
				{
	                FrameworkHelpers.ClearChildrenUnderRootObject(playerIconNodes[i].gameObject.transform);
	                // Slot 0 uses the leader prefab. The picker is created under the grid, then
	                // reparented to the slot node and moved to its position.
	                HeroPickerItemController newPicker = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>( i == 0 ? _pickerLeaderItemPrefab : _pickerItemPrefab, heroScrollGrid);
	                newPicker.Setup(this.gameObject, character, false, false, true);
	                newPicker.drag.scrollView = this.scrollView;
	                newPicker.gameObject.transform.parent = playerIconNodes[i].transform;
	                newPicker.gameObject.transform.position = newPicker.gameObject.transform.parent.position;
	                newPicker.RemoveShardBar();
                
                    // A character that meets the criteria gets buff or debuff arrows; one that
                    // fails gets a red warning instead.
                    if ( this._versusController.CharacterMeetsCriteria(character, this._params.scriptedBattleID ) )
	                {
		                 List<IStatusEffect> modifiers = this._app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(insertedCharacters[i], this._params.scriptedBattleID);
		                bool hasBuff = false;
		                bool hasDebuff = false;
		                for (int j = 0; j < modifiers.Count; j++)
		                {
			                if (modifiers[j].GetTag() == CombatAbility.StatusEffectTagType.Buff)
			                {
				                hasBuff = true;
			                }
			                else if (modifiers[j].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
			                {
				                hasDebuff = true;
			                }
		                }
		                if (hasBuff && hasDebuff)
		                {
			                newPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.UpAndDown);
		                }
		                else if (hasBuff)
		                {
			                newPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Up);
		                }
		                else if (hasDebuff)
		                {
                            newPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Down);
		                }
                    }
                    else
                    { 
                        newPicker.addRedWarning();
                    }

	                // The leader hub changes only when slot 0 is rebuilt with a new character.
	                if ( i == 0 )
	                {
                        this.TeamLeaderInfoHub.SetLeader ( character );
	                }

					HoldButtonElement hb = NGUITools.AddMissingComponent<HoldButtonElement>( newPicker.gameObject );
					if ( hb != null )
					{
						string characterID = character.GetID ();
						HoldButtonElement.HoldCallback onPressStart = delegate {
						};

						// Releasing a slot icon in place removes that character from the current
						// team.
						HoldButtonElement.HoldCallback onReleaseInPlace = delegate {
							this.OnRemoveHeroFromSuperTeam ( characterID );
						};

						hb.RegisterHoldCallback(config.touchHoldTime, null, onPressStart, null, onReleaseInPlace );

						// Deselect step of the FTUE on the last slot. The slot's "Frame" child is
						// highlighted, and its click closes the popup and runs the same removal as
						// a tap.
						if ((i == config.superteamMaxHeroics - 1) && config.enableFTUE)
						{
							ProfileData profileData = this._app.GetProfile ().ProfileData;
							if (!profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd) && profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded))
							{

								GameObject picture = newPicker.transform.Find ("Frame").gameObject;
								DebugUtils.Assert(picture != null, "HeroPicker is missing a \"Frame\" child for FTUE, did the prefab change?");

								UIHighlight picHighlight = NGUITools.AddMissingComponent<UIHighlight>(picture);
								picHighlight.highlightName = "SuperTeamDeleselectHero";

								UIHighlightControllerParams param = new UIHighlightControllerParams
								{
									eventManager = this._app.GetEventManager(),
									highlight =	picHighlight,
									clickCallback = delegate{
										this._app.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup, null));
										onReleaseInPlace(this);
									}
								};

								ImportantFTUEUIController.Show(
									this._app.GetLocalizationManager().T("ftue_deselect_hero_message"),
                                    UIWidget.Pivot.Top, UILayerEnums.ConfirmationLayer);

								profileData.TryMarkAsTempSeen("FTUE_DeselectHeroForSwap", this._app.GetTrackingManager());

								this._app.GetUIManager().MakeHighlightCurrent((int)UILayerEnums.OverlayLayers, UIHighlightController.UIKey, param);
							}
						}
					}
                    
                    // A filled slot hides its highlight and disables its node widget.
                    this.playerIconHighlithedNodes[i].gameObject.SetActive(false);
                    this.playerIconNodes[i].enabled = false;
                }
            }
            else
            {
				// Only the first empty slot is highlighted. With slots [A, null, null], slot 1 is
				// highlighted and slot 2 is not.
				FrameworkHelpers.ClearChildrenUnderRootObject(playerIconNodes[i].gameObject.transform);
				this.playerIconHighlithedNodes[i].gameObject.SetActive(!hasShownHighlight);
				hasShownHighlight = true;
                this.playerIconNodes[i].enabled = true;
                
                // An empty leader slot clears the leader text and the leader hub.
                if ( i == 0 )
	            {
                    this.LeaderMoveDescription.text = string.Empty;
                    this.TeamLeaderInfoHub.ClearLeader ();
	            }
            }
        }

		
		this.BondsInfoHub.UpdateBonds ( insertedCharacters );
		this.TeamSynergyInfoHub.UpdateTeamSynergy ( insertedCharacters );
		this.ModifiersInfoHub.UpdateModifiers ( insertedCharacters );
		// Battle conditions exist only for PvE.
		if ( !this._isPvp )
			this.PveHub.UpdateConditions ( insertedCharacters, this._params.scriptedBattleID );
    }
    #endregion


    /// <summary>
    /// Choosing the active type again clears the filter. For example, A then A gives Unset, and A
    /// then B gives B. The grid is then refreshed, only the matching affinity marker is shown, and
    /// every icon is dimmed to 0.5 and desaturated while any filter is on.
    /// </summary>
    protected void setDamageType(BattleManager.DamageType value)
    {
        
        if(this._damageType == value)
           {
               this._damageType = BattleManager.DamageType.Unset;
          }
        else
        {
        this._damageType = value;
        }
        this.UpdatePickerGrid();
        
        int index = 0;
        foreach (var item in UIAnimationUtils.DamageTypeToSprite)
        {
            AffinityToggle[index].gameObject.SetActive(item.Key == this._damageType);
            AffinityToggleIcon[index].alpha = this._damageType == BattleManager.DamageType.Unset ? 1.0f : 0.5f;
            AffinityToggleIcon[index].Desaturated = this._damageType != BattleManager.DamageType.Unset;
            index ++;
        }
    }
    /// <summary>
    /// Each affinity button passes its type to the toggle in setDamageType.
    /// </summary>
    public void OnDamageTypeA()
    {
        this.setDamageType(BattleManager.DamageType.DamageTypeA);
    }

    public void OnDamageTypeB()
    {
        this.setDamageType(BattleManager.DamageType.DamageTypeB);
    }

    public void OnDamageTypeC()
    {
        this.setDamageType(BattleManager.DamageType.DamageTypeC);
    }
    
	/// <summary>
	/// Besides building the highlight params, points the picker's click action at
	/// OnAddHeroToSuperTeam and adds a UIHighlight to its bottom border.
	/// </summary>
	public UIHighlightControllerParams generateHeroPickerFTUEParams( HeroPickerItemController heroPicker, System.Action callback)
	{			
		heroPicker.onClickAction = this.OnAddHeroToSuperTeam;
		
		UIHighlight uiHighlight = heroPicker.bottomBorder.gameObject.AddComponent<UIHighlight>();
		uiHighlight.highlightName = "SuperTeamBuildingButton";
		
		UIHighlightControllerParams param = new UIHighlightControllerParams
		{
			eventManager = this._app.GetEventManager(),
			highlight = uiHighlight,
			clickCallback = callback
		};
		return param;
	}

	/// <summary>
	/// UIToggle.current is the toggle that fired. Turning one on fades both hubs out over 0.15 s,
	/// hides the VS icon, selects the matching panel and deselects the others. Turning one off
	/// closes the panels only when no toggle remains on.
	/// </summary>
	public void ToggleInfoButtonClick ()
	{
		bool value = UIToggle.current.value;
		string toggleName = UIToggle.current.name;

		if (value)
		{
			TweenAlpha.Begin ( this.PveHub.gameObject, 0.15f, 0f );
			TweenAlpha.Begin ( this.PvpHub.gameObject, 0.15f, 0f );
			this.VSIcon.SetActive(false);

			for ( int i = 0; i < this.toggleButtons.Length; i++ )
			{
				if (toggleName == this.toggleButtons [ i ].name)
				{
                    this.toggleButtons [ i ].GetComponent<VersusInfoPanel> ().Select ();
                    // Runs only for the toggle whose name matches the one that fired.
                    this.PvpHub.HideEnemyInfo ( false );
				}
				else
				{
                    this.toggleButtons [ i ].GetComponent<VersusInfoPanel> ().Deselect ();
				}
			}
		}
		else
		{
			bool anyValue = false;
			for ( int i = 0; i < this.toggleButtons.Length; i++ )
			{
				anyValue = anyValue || this.toggleButtons [ i ].value;
			}

			if (!anyValue)
				this.CloseInfoPanels();	
		}
	}

	/// <summary>
	/// Replays the VS icon's fade and scale tweens, reactivates the active hub at full alpha and
	/// replays its slide, then deselects every panel and turns every toggle off.
	/// </summary>
	public void CloseInfoPanels()
	{
        // Reveal VS in case it's not visible
        this.VSIcon.GetComponent<TweenAlpha>().ResetToBeginning();
        this.VSIcon.GetComponent<TweenScale>().ResetToBeginning();
        this.VSIcon.GetComponent<TweenAlpha>().PlayForward();
        this.VSIcon.GetComponent<TweenScale>().PlayForward();

        // Reveal hub
        if (this._isPvp)
        {
            // The VS icon is made active only for PvP; in PvE its tweens replay but it stays as
            // Setup left it.
            this.VSIcon.SetActive(true);
            this.PvpHub.gameObject.SetActive(true);
            TweenAlpha.Begin ( this.PvpHub.gameObject, 0.01f, 1f );
            this.PvpHub.gameObject.GetComponent<TweenPosition>().ResetToBeginning();
            this.PvpHub.gameObject.GetComponent<TweenPosition>().PlayForward();
        }
        else
        {
            this.PveHub.gameObject.SetActive(true);
            TweenAlpha.Begin(this.PveHub.gameObject, 0.01f, 1f);
            this.PveHub.gameObject.GetComponent<TweenPosition>().ResetToBeginning();
            this.PveHub.gameObject.GetComponent<TweenPosition>().PlayForward();
        }
		
		for (int i = 0; i < this.toggleButtons.Length; i++)
		{
			this.toggleButtons [ i ].GetComponent<VersusInfoPanel> ().Deselect ( true );
			this.toggleButtons [ i ].value = false;
		}
	}
	
	/// <summary>
	/// Returns the first toggle whose panel has the given type, or null when none does. Setup
	/// dereferences the result for Modifiers, so that toggle must exist.
	/// </summary>
	public UIToggle GetToggleButton ( VersusInfoPanel.InfoPanelType type)
	{
		for (int i = 0; i < this.toggleButtons.Length; i++)
		{
			if (this.toggleButtons [ i ].GetComponent <VersusInfoPanel> ().GetPanelType() == type)
			{
				return this.toggleButtons [ i ];
			}
		}
		return null;
	}
}
