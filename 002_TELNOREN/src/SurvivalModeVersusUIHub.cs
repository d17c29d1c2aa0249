/*
 * Drives the survival-mode team selection screen: it reads node parameters from JSON, lists the
 * player's eligible characters in a scroll grid, lets them be held to add to or remove from a
 * locally edited team, and starts the battle for the chosen node. Entry goes through Show, which
 * builds a UI URL; OnEnter then loads the picker prefabs and calls Setup, which wires the
 * managers, the info hubs and the picker grid. The team itself lives in the survival manager's
 * LocallyModifiedTeam, which every display method reads, and it is locked for editing while the
 * screen is open. Edits call UpdateSuperTeam, which hides the chosen characters from the grid and
 * redraws the team slots. OnExit or StartBattle flushes the team and releases the lock.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalModeVersusUIHub : UIElement, IEventListener
{
	//Stored Data
	private SurvivalVersusScreenParams _params;

	//Prefabs
	public VersusTeamLeaderInfoHub TeamLeaderInfoHub;
	public VersusModifiersInfoHub ModifiersInfoHub;

	// References set from within the prefab
	public UILabel teamPowerLabel;
	public UIWidget[] playerIconNodes;

	public UIWidget[] playerIconHighlithedNodes;
	public UIGrid heroScrollGrid;
	public UIScrollView heroScrollView;
	public UILabel noCharactersLabel;
	private GameObject _pickerItemPrefab;
	private GameObject _pickerLeaderItemPrefab;
	/// <summary>
	/// Pickers for characters that are not unlockable; only these are re-filtered by
	/// UpdatePickerGrid and have tooltips closed by KillToolTips.
	/// </summary>
	public List<HeroPickerItemController> _heroPickerList = new List<HeroPickerItemController>();
	public UIToggle[] toggleButtons;

	/// <summary>
	/// Set by the first back press so repeated presses do not queue more than one back navigation;
	/// nothing in this class clears it.
	/// </summary>
	private bool _willTransitionStates;
	/// <summary>
	/// True while the grid is being dragged; the picker rollover callback checks it so tooltips do
	/// not open mid-drag.
	/// </summary>
	private bool _isScrollingSuperheroesList = false;

	private UITopBarHub _topBar;

	private VersusUIController _versusController;
	private bool _isPvp;

	public static readonly string UIKey = "SurvivalModeVersusUI";

	private string heroPickerPrefabName = Files.heroPrefab_95;
	private RalveRen _app;

	private LocalizationManager _loc;
	private HeroRankUpController _rankUpController;
	private SurvivalModeManager _manager;

	public UISprite Scrim;
	public UILabel bonusTextLabel;
	/// <summary>
	/// Makes the rollover popup appear at most once for this instance; nothing here resets it.
	/// </summary>
	private bool rolloverPopupShown;

	public static readonly string StartBattleSuccessEventName = "StartBattleSuccessEventName";
	public static readonly string StartBattleFailEventName = "StartBattleFailEventName";

	private SuperteamLayout superteamLayout;

	/// <summary>
	/// Current affinity filter for the grid; Unset means every damage type is shown.
	/// </summary>
	private BattleManager.DamageType _damageType = BattleManager.DamageType.Unset;

	public UISprite[] AffinityToggle;
	public UISprite[] AffinityToggleIcon;

	public SurvivalModeVersusInfoHub survivalInfoHub;

	/// <summary>
	/// Every branch returns false, whatever the event. A start-battle success closes this screen
	/// and a failure hides the scrim. An unlock rebuilds the grid and redraws the team.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(Profile.CurrencyChangedEventName))
		{
		}
		else if (evt.GetName().Equals(OutpostManager.StartBattleFailed) || evt.GetName().Equals(Profile.StaminaEnergyUpdatedEventName))
		{
		}
		else if (evt.GetName().Equals(VersusUIHub.StartBattleSuccessEventName))
		{
			_app.GetUIManager().KillLastUI(UIKey);
		}
		else if (evt.GetName().Equals(VersusUIHub.StartBattleFailEventName))
		{
			Scrim.gameObject.SetActive(false);
		}
		else if (evt.GetName().Equals(HeroPickerItemController.CharacterUnlockCompleteEvent))
		{
			PopulatePickerGrid();
			UpdateSuperTeam();
		}
		else if (evt.GetName() == SurvivalModeManager.SurvivalModeRolledOverMessage && !rolloverPopupShown)
		{
			// The popup's button routes through OnBack, so it follows the same guarded back
			// navigation as the back button.
			System.Action backAction = () =>
			{
				OnBack();
			};

			Helpers.QueueBasicPopup(_loc.T("tf_survival_mode_rollover_popup_title"), _loc.T("tf_survival_mode_rollover_popup_desc"), _loc.T("tf_survival_mode_rollover_popup_back"), backAction, true, 10, true);
			rolloverPopupShown = true;
		}
		return false;
	}

	private void OnEnable()
	{
		UpdateTopBar();
	}

	/// <summary>
	/// Needs _app and _loc, so when OnEnable runs before Setup it does nothing and Setup calls it
	/// again. Any existing bar is removed first so repeated calls never stack bars.
	/// </summary>
	void UpdateTopBar()
	{
		if (_app != null)
		{
			if (_topBar != null)
			{
				_topBar.Remove();
				_topBar = null;
			}
			string name = _loc.T("tf_versus_topbartitle_survival");
			UITopBarHub.UITopBarParams barParams = new UITopBarHub.UITopBarParams { name = name, includeNativeShare =	 true };
			barParams.currencies = new List<string>(){Currency.HeroPoints};
			_topBar = UITopBarHub.Show(barParams);
			_topBar.gameObject.name += " (Versus)";
		}
	}

	/// <summary>
	/// Pairs with OnEnable so the top bar only exists while this screen is enabled.
	/// </summary>
	private void OnDisable()
	{
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
	}
	
	/// <summary>
	/// The query keys nodeProtoID, scriptedBattleID and nodeIndex match the keys
	/// SurvivalVersusScreenParams reads in Setup. The node's battle JSON must contain a
	/// ScriptedBattle entry.
	/// </summary>
	public static void Show(SurvivalModeManager.ThreatNode node, int nodeIndex)
	{
		RalveRen app = RalveRen.Instance;
		app.GetTrackingManager().TrackUINavigationEntered("game", "versusSurvival");
		string url = string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&nodeProtoID={3}&scriptedBattleID={4}&nodeIndex={5}",
			UIKey,
			UITransitionManager.Transition.FadeOutInViaBlackLongIn,
			UILayerEnums.DefaultScreenLayer,
			node.NodeProtoId,
			node.BattleJson["ScriptedBattle"].AsString,
			nodeIndex.ToString());
		app.GetURLHandler().HandleURL(url);
	}
	
	/// <summary>
	/// Prefabs are loaded before Setup because Setup builds the picker grid and team slots from
	/// them. Listeners are added after Setup because _app is only assigned there.
	/// </summary>
	protected override void OnEnter(int direction, object param)
	{
		_pickerItemPrefab = Resources.Load(heroPickerPrefabName) as GameObject;
		_pickerLeaderItemPrefab = Resources.Load(Files.heroPrefab_95) as GameObject;

		FloatersUIController floater = FindObjectOfType<FloatersUIController>();
		if(floater != null) {
			floater.HideAll();
		}
		Setup(param);

		_app.GetEventManager().AddListener(this, Profile.CurrencyChangedEventName);

		_app.GetEventManager().AddListener(this, Profile.StaminaEnergyUpdatedEventName);
		_app.GetEventManager().AddListener(this, OutpostManager.StartBattleFailed);
		_app.GetEventManager().AddListener(this, VersusUIHub.StartBattleSuccessEventName);
		_app.GetEventManager().AddListener(this, VersusUIHub.StartBattleFailEventName);
		_app.GetEventManager().AddListener(this, HeroPickerItemController.CharacterUnlockCompleteEvent);
		_app.GetEventManager().AddListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);

		// Drag handlers are attached here and removed in OnExit, so the scroll flag only tracks
		// drags while the screen is active.
		UIScrollView scrollView = gameObject.GetComponentInChildren<UIScrollView>();
		_isScrollingSuperheroesList = false;
		scrollView.onDragStarted +=  OnStartScrollingSuperheroesList;
		scrollView.onDragFinished +=  OnFinishScrollingSuperheroesList;
	}

	/// <summary>
	/// The param must be a Json.Value; the parameter object takes _app from RalveRen.Instance,
	/// which every later step depends on.
	/// </summary>
	public void Setup(object param)
	{
		Json.Value json = param as Json.Value;
		DebugUtils.Assert(json != null, "Versus UI Needs Params");

		SurvivalVersusScreenParams args = new SurvivalVersusScreenParams(json);
		_app = args.app;
		_loc = _app.GetLocalizationManager();
		_app.GetProfile().SuperteamManager.UpdateLocalCopy();

		_rankUpController = _app.GetHeroRankUpController();
		_manager = _app.GetSurvivalModeManager();

		UpdateTopBar();

		_params = ( args != null ? args : new SurvivalVersusScreenParams());
		// FindNodeByProtoID returns null on no match, but node is dereferenced by the info hub and
		// the switch below, so the proto ID must match a node.
		SurvivalModeManager.ThreatNode node = FindNodeByProtoID(_params.nodeProtoID);

		survivalInfoHub.Setup(_app, node);

		TeamLeaderInfoHub.Setup(_app);
		ModifiersInfoHub.Setup(_app, _params.scriptedBattleID);

		_versusController = _app.GetVersusUIController();

		// Locks the local team while it is edited here; OnExit and StartBattle both unlock it
		// after flushing.
		_manager.LockLocalTeam = true;
		
		PopulatePickerGrid(null);
		// With the filter already Unset, setDamageType keeps it Unset and also resets the affinity
		// toggle visuals.
		setDamageType(BattleManager.DamageType.Unset);

		// Only the bonus types listed show the label with their description; a type not listed
		// leaves the label as it was.
		switch(node.PrototypeNode.Type)
		{
		case ThreatNodePrototype.BonusType.EnergyNode:
			bonusTextLabel.gameObject.SetActive(true);
			bonusTextLabel.text = _loc.T("tf_survival_mode_energy_bonus_desc");
			break;
		case ThreatNodePrototype.BonusType.MysticNode:
			bonusTextLabel.gameObject.SetActive(true);
			bonusTextLabel.text = _loc.T("tf_survival_mode_mystical_bonus_desc");
			break;
		case ThreatNodePrototype.BonusType.PhysicalNode:
			bonusTextLabel.gameObject.SetActive(true);
			bonusTextLabel.text = _loc.T("tf_survival_mode_physical_bonus_desc");
			break;
		case ThreatNodePrototype.BonusType.HeroNode:
			bonusTextLabel.gameObject.SetActive(true);
			bonusTextLabel.text = _loc.T("tf_survival_mode_heroes_bonus_desc");
			break;
		case ThreatNodePrototype.BonusType.VillainNode:
			bonusTextLabel.gameObject.SetActive(true);
			bonusTextLabel.text = _loc.T("tf_survival_mode_villains_bonus_desc");
			break;
		case ThreatNodePrototype.BonusType.None:
			bonusTextLabel.gameObject.SetActive(false);
			break;
		}

		UpdateSuperteamDisplay();
		CloseInfoPanels();
	}

	/// <summary>
	/// Linear scan over the manager's nodes comparing proto IDs; returns the first match, or null.
	/// </summary>
	private SurvivalModeManager.ThreatNode FindNodeByProtoID(string nodeProtoID)
	{
		for( int i = 0; i < _manager.TotalNodes; ++i )
		{
			SurvivalModeManager.ThreatNode node = _manager.GetNodeByIndex(i);
			if( node.NodeProtoId == nodeProtoID )
			{
				return node;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Flushes and unlocks the team, then detaches the same event names OnEnter registered, so
	/// events stop reaching a closed screen.
	/// </summary>
	protected override void OnExit(int direction)
	{
		base.OnExit (direction);
		if(_app != null)
		{
			if(_manager != null) 
			{
				_manager.FlushTeam();
				_manager.LockLocalTeam = false;

			}
			_app.GetEventManager().DetachListener(this, OutpostManager.StartBattleFailed);
			_app.GetEventManager().DetachListener(this, Profile.CurrencyChangedEventName);
			_app.GetEventManager().DetachListener(this, Profile.StaminaEnergyUpdatedEventName);
			_app.GetEventManager().DetachListener(this, VersusUIHub.StartBattleSuccessEventName);
			_app.GetEventManager().DetachListener(this, VersusUIHub.StartBattleFailEventName);
			_app.GetEventManager().DetachListener(this, HeroPickerItemController.CharacterUnlockCompleteEvent);
			_app.GetEventManager().DetachListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);
		}

		FloatersUIController floater = FindObjectOfType<FloatersUIController>();
		if(floater != null) {
			floater.ShowAll();
		}
		// Removes the drag handlers added in OnEnter; they must be the same method groups for
		// removal to take effect.
		UIScrollView scrollView = gameObject.GetComponentInChildren<UIScrollView>();
		scrollView.onDragStarted -=  OnStartScrollingSuperheroesList;
		scrollView.onDragFinished -=  OnFinishScrollingSuperheroesList;
	}

	private void UpdateSuperteamDisplay()
	{
		List<string> characters = _manager.PlayerData.LocallyModifiedTeam;

		UpdateSuperteamLabelPowerLabel(characters);
		// update artwork
		ShowSuperteam();
	}

	private int GetNumCharactersInCurrentSuperteam()
	{
		return _manager.PlayerData.LocallyModifiedTeam.Count;
	}

	public delegate void BackButtonCB ();

	/// <summary>
	/// Sums the power of each team ID found among owned characters, so IDs with no owned character
	/// add 0. For example, 1200 + 900 = 2100 against a recommended 2500 falls short and gets the
	/// colour markup prefix; 2500 or more is shown plain.
	/// </summary>
	private void UpdateSuperteamLabelPowerLabel(List<string> characters)
	{
		int totalPower = 0;
		for( int i = 0; i < characters.Count; ++i )
		{
			CharacterInstance charInst = CharacterManager.GetCharacterById(characters[i], _app.GetProfile().CharacterManager.OwnedCharacters);
			if( charInst != null )
			{
				totalPower += charInst.GetPower();
			}
		}

		string team_color;

		if( totalPower >= survivalInfoHub.recommendedScore )
			team_color = totalPower.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		else
			team_color = "[FF0000]" + (totalPower).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

		// The localized string takes two arguments, "1" and "2"; the second is the formatted
		// power.
		teamPowerLabel.text = _loc.T("tf_versus_exp", "1", name, "2", team_color);
	}

	public void OnBackClicked()
	{
		if (_willTransitionStates)
			return;
		_willTransitionStates = true;
		
		// Goes back one step with destructive rollback through the URL handler, using the same
		// transition as Show.
		RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
			PanelId,
			UITransitionManager.Transition.FadeOutInViaBlackLongIn));
	}

	public override void OnBack()
	{
    	OnBackClicked();
    }

	/// <summary>
	/// Does nothing if the ID is not on the team, so a repeated hold cannot remove twice or replay
	/// the sound.
	/// </summary>
	public void OnRemoveHeroFromSuperTeam(string characterID)
	{
		List<string> characters = _manager.PlayerData.LocallyModifiedTeam;
		if(characters.Contains(characterID)) {
			_manager.RemoveCharacterFromTeam(characterID);
			_app.GetUISoundManager().PlaySound("RemoveCharacter");
			UpdateSuperTeam();
		}
	}

	/// <summary>
	/// Re-filters the grid first, so the removed or added character changes visibility before the
	/// team slots redraw.
	/// </summary>
	public void UpdateSuperTeam()
	{
		if (heroScrollGrid == null) 
		{
			return;
		}
		
		UpdatePickerGrid();
		UpdateSuperteamDisplay();
	}

	/// <summary>
	/// Takes the first slot below CharactersPerSuperteam that is past the list end or holds an
	/// empty string. With team ["a", "", "c"], slot 1 is used. A character already on the team, or
	/// one whose status says dead, is never added. Slot significanceTeamLeader picks the lead
	/// sound.
	/// </summary>
	private void OnAddHeroToSuperTeam(HeroPickerItemController.HeroPickerOnClickData data)
	{
		bool foundOpenSlot = false;
		int leaderSlot = _app.GetGlobalConfig().slotSignificanceTeamLeader;
		List<string> characters = _manager.PlayerData.LocallyModifiedTeam;

		// The loop stops as soon as a slot is filled, so each call adds at most one character.
		for(int i = 0; i < SuperteamManager.CharactersPerSuperteam && !foundOpenSlot; i++) {
			if(i >= characters.Count || characters[i] == string.Empty) {
				if(!characters.Contains(data.CharacterID)) {
					CharacterStatusData statusData = _manager.PlayerData.TryGetCharacterStatus(data.CharacterID);
					if(statusData == null || statusData.IsDead == false)
					{
						_manager.AddCharacterToTeam(data.CharacterID, i);
						string sound = i == leaderSlot ? "AddCharacterToLeadSlot" : "AddCharacterToNormalSlot";
						_app.GetUISoundManager().PlaySound(sound);
						foundOpenSlot = true;
					}
				}
			}
		}
		if(foundOpenSlot)
		{
			UpdateSuperTeam();
		}
	}
	
	private void OnFinishScrollingSuperheroesList()
	{
		_isScrollingSuperheroesList = false;
	}
	private void OnStartScrollingSuperheroesList()
	{
		_isScrollingSuperheroesList = true;
		// Closing every tooltip at drag start stops rollover tooltips from staying open while the
		// list moves.
		KillToolTips();
	}

	private void KillToolTips()
	{
		for(int i = 0; i < _heroPickerList.Count; ++i ) {
			_heroPickerList[i].tooltip.ForceCloseTooltip();
		}
	}

	/// <summary>
	/// Every grid picker is built here. The picker's drag is tied to the grid's scroll view so
	/// dragging a picker scrolls the list.
	/// </summary>
	private HeroPickerItemController CreateHeroPicker(CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController heroPicker = null;
	
		heroPicker = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerItemPrefab, heroScrollGrid);
		heroPicker.Setup(gameObject, c, false, false, true);
		heroPicker.drag.scrollView = scrollView;
		heroPicker.transform.parent = heroScrollGrid.transform;
		heroPicker.RemoveShardBar();

		return heroPicker;
	}

	/// <summary>
	/// Returns null when a damage filter is active and this character's type differs, so the caller
	/// must handle a null picker.
	/// </summary>
	private HeroPickerItemController CreateUnlockableCharacterPicker(GlobalConfigManager config, CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController heroPicker = null;

		if(_damageType == BattleManager.DamageType.Unset || c.GetDamageType() == _damageType)
		{
			heroPicker = CreateHeroPicker(c, scrollView);

			// Overriding characte picker gesture listiner so that when dragging we dont' get this event
			HoldButtonElement holdButton = heroPicker.gameObject.AddMissingComponent<HoldButtonElement>();
			if(holdButton != null) // We should always have this button if it's a heromodify UI
			{   
				// Empty hold callback: holding an unlockable picker does nothing to the team.
				HoldButtonElement.HoldCallback HoldCallback = p =>
				{	
				};
				HoldButtonElement.HoldCallback nullHoldCallback = null;
				holdButton.RegisterHoldCallback(config.touchHoldTime, null, HoldCallback, null, nullHoldCallback);
			}
		
			// A picker was created, so the grid is not empty and the placeholder label is hidden.
			noCharactersLabel.gameObject.SetActive(false);
		}
		return heroPicker;
	}

	/// <summary>
	/// Characters that are locked or fail the battle criteria are shown desaturated and get no hold
	/// callback, so they cannot be added.
	/// </summary>
	private HeroPickerItemController CreateCharacterPicker(GlobalConfigManager config, ProfileData profileData, CharacterInstance c, UIScrollView scrollView)
	{
		HeroPickerItemController heroPicker = null;
		bool char_meet_criteria = _versusController.CharacterMeetsCriteria(c, _params.scriptedBattleID);
		heroPicker = CreateHeroPicker(c, scrollView);
		heroPicker.SetDesaturated(!c.IsUnlocked() || !char_meet_criteria);

		// Overriding characte picker gesture listiner so that when dragging we dont' get this event
		HoldButtonElement holdButton = heroPicker.gameObject.AddMissingComponent<HoldButtonElement>();
		if(holdButton != null) // We should always have this button if it's a heromodify UI
		{
			// The ID is taken before the closures are built, so each callback adds the character
			// it was created for.
			string characterID = c.GetID();
		
			// Rollover opens the tooltip unless the list is being dragged; roll-off always closes
			// it.
			HoldButtonElement.HoldCallback rollOverCallBack = p =>
			{
				if(!_isScrollingSuperheroesList) {
					heroPicker.tooltip.InitiateNow();
        		}
			};

			HoldButtonElement.HoldCallback HoldCallback = null;
			if(c.IsUnlocked() && char_meet_criteria)
			{
				HoldCallback = p =>
				{
					HeroPickerItemController.HeroPickerOnClickData newdata = new HeroPickerItemController.HeroPickerOnClickData();
					newdata.CharacterID = characterID;
					newdata.JustUnlocked = false;

					OnAddHeroToSuperTeam(newdata);
				};
			}

			HoldButtonElement.HoldCallback rollOfCallback = p =>
			{
				heroPicker.tooltip.ForceCloseTooltip();
			};
			holdButton.RegisterHoldCallback(config.touchHoldTime, null, rollOverCallBack, rollOfCallback, HoldCallback);
		}
		return heroPicker;
	}

	/// <summary>
	/// Rebuilds the grid from scratch: owned characters, minus those failing restrictions, plus
	/// restriction-passing unlockables, sorted by SortCharacter. The placeholder label starts
	/// visible and is hidden once any picker is shown.
	/// </summary>
	public void PopulatePickerGrid(HeroPickerItemController.HeroPickerOnClickData data = null)
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(heroScrollGrid.transform);
		_heroPickerList.Clear();
		UIScrollView scrollView = gameObject.GetComponentInChildren<UIScrollView>();

		noCharactersLabel.gameObject.SetActive(true);
		GlobalConfigManager config = _app.GetGlobalConfig();
		ProfileData profileData = _app.GetProfile().ProfileData;

		List<CharacterInstance> characters = new List<CharacterInstance>(_app.GetProfile().CharacterManager.OwnedCharacters);
		RemoveRestrictedCharacters(characters);
		AddUnlockableCharacters(characters);

		characters.Sort(SortCharacter);

		for (int i = 0, iend = characters.Count; i < iend; ++i)
		{
			CharacterInstance character = characters[i];
			HeroPickerItemController heroPicker = null;
			
			// Unlockable pickers are kept out of _heroPickerList, so UpdatePickerGrid never hides
			// them when a team member or filter changes.
			if (_rankUpController.CanUnlockCharacter(character.ProtoID, _app.GetProfile()))
			{
				heroPicker = CreateUnlockableCharacterPicker(config, character, scrollView);
			}
			else
			{
				heroPicker = CreateCharacterPicker(config, profileData, character, scrollView);
				_heroPickerList.Add(heroPicker);
			}
			AddBuffDebuffArrows( character, heroPicker);

			// AddBuffDebuffArrows has already returned early for a null picker; this skips the
			// health setup for filtered-out unlockables.
			if(heroPicker == null)
			{
				continue;
			}

			CharacterStatusData statusData = _manager.PlayerData.TryGetCharacterStatus(character.ID);
			if(statusData != null)
			{
				// Bars are fractions of max HP at the current rank and level. For example, 300
				// health and 150 shields on 1200 max HP give 0.25 and 0.125.
				float maxHealth = character.GetMaxHP(character.Rank, character.Level);
				heroPicker.ShowHealthBars(statusData.Health / maxHealth, statusData.Shields / maxHealth);
				if(statusData.IsDead)
				{
					// Dead characters stay listed but are greyed out and lose their click action.
					heroPicker.SetDesaturated(true);
					heroPicker.onClickAction = null;
				}
			}
			else
			{
				// No recorded status is shown as full health and no shields.
				heroPicker.ShowHealthBars(1.0f, 0.0f);
			}
			heroPicker.SetupHealthTooltip();
		}
		UpdatePickerGrid();
	}

	/// <summary>
	/// Iterates the kept pickers and hides any that are on the team or fail an active damage
	/// filter. This method only ever hides the placeholder label, never shows it.
	/// </summary>
	public void UpdatePickerGrid()
	{
		for (int i=_heroPickerList.Count - 1; i >= 0; --i)
		{
			if (_heroPickerList[i] != null)
			{
				// Looks the character up by the picker's prototype ID to compare its instance ID
				// with the team list.
				CharacterInstance instance = _app.GetProfile().CharacterManager.GetCharacterByProtoId(_heroPickerList[i].GetCharacterPrototypeID());
				
				if (_manager.PlayerData.LocallyModifiedTeam.Contains(instance.ID) || (_damageType != BattleManager.DamageType.Unset && instance.GetDamageType() != _damageType))
				{
					_heroPickerList[i].gameObject.SetActive(false);
				}
				else
				{
					_heroPickerList[i].gameObject.SetActive(true);
					noCharactersLabel.gameObject.SetActive(false);
				}
			}
		}

		// The grid is repositioned and the scroll bounds recomputed so hidden pickers leave no
		// gaps and the view fits the new content.
		heroScrollGrid.repositionNow = true;
		heroScrollGrid.Reposition();

		heroScrollView.InvalidateBounds();
		heroScrollView.Scroll(-10*0.01f);
	}

	/// <summary>
	/// Ordering: unlockable first, then alive before dead, then higher power first, then name. With
	/// both alive and powers x = 500 and y = 300, y - x = -200, so x sorts first. Equal power falls
	/// back to an ordinal string comparison of names.
	/// </summary>
	private int SortCharacter(CharacterInstance x, CharacterInstance y)
	{
		if (_rankUpController.CanUnlockCharacter(x.ProtoID, _app.GetProfile()))
		{
			if (!_rankUpController.CanUnlockCharacter(y.ProtoID, _app.GetProfile()))
			{
				return -1;
			}
		}
		else if (_rankUpController.CanUnlockCharacter(y.ProtoID, _app.GetProfile()))
		{
			return 1;
		}
		SurvivalModeManager sm = _app.GetSurvivalModeManager();

		CharacterStatusData xStatus = sm.PlayerData.TryGetCharacterStatus(x.ID);
		CharacterStatusData yStatus = sm.PlayerData.TryGetCharacterStatus(y.ID);
		bool xAlive = true;
		bool yAlive = true;

		// A character with no status record counts as alive.
		if(xStatus != null && xStatus.IsDead)
		{
			xAlive = false;
		}
		
		if(yStatus != null && yStatus.IsDead)
		{
			yAlive = false;
		}

		if(xAlive && !yAlive)
		{
			return -1;
		}
		else if(yAlive && !xAlive)
		{
			return 1;
		}

		
		int deltaPower = y.GetPower() - x.GetPower();
		if (deltaPower == 0)
		{
			deltaPower = x.GetName().CompareTo(y.GetName());
		}
		return deltaPower;
	}

	/// <summary>
	/// Any buff gives Up, any debuff gives Down, both give UpAndDown. With no tagged effects no
	/// arrow call is made.
	/// </summary>
	private void AddBuffDebuffArrows(CharacterInstance c,  HeroPickerItemController heroPicker )
	{
		if(heroPicker == null)
		{
			return;
		}

		List<IStatusEffect> effects = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(c, _params.scriptedBattleID);
		
		bool buff = false;
		bool debuff = false;
		for(int i1 = 0; i1 < effects.Count; i1++)
		{
			if(effects[i1].GetTag() == CombatAbility.StatusEffectTagType.Buff)
			{
				buff = true;
			}
			else if( effects[i1].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
			{
				debuff = true;
			}
		}
		if(buff && debuff)
		{
			heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.UpAndDown);
		}
		else if(buff)
		{
			heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Up);
		}
		else if(debuff)
		{
			heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Down);
		}
	}

	/// <summary>
	/// Unlockable prototypes are resolved to instances through the character manager and kept only
	/// if they pass the battle's restrictions.
	/// </summary>
	public void AddUnlockableCharacters(List<CharacterInstance> characters)
	{
		List<CharacterPrototype> unlockableProtos = _rankUpController.GetUnlockableProtos();
		for (int i = 0; i < unlockableProtos.Count; ++i)
		{
			CharacterInstance unlockableChar = _app.GetProfile().CharacterManager.GetCharacterByProtoId(unlockableProtos[i].ProtoID);

			if(_versusController.CharacterMeetsRestrictions(unlockableChar, _params.scriptedBattleID))
			{
				characters.Add(unlockableChar);
			}
		}
	}
	
	public void RemoveRestrictedCharacters(List<CharacterInstance> characters)
	{
		// Walks backward so RemoveAt does not shift unvisited entries and skip one.
		for(int i = characters.Count - 1; i >= 0; --i)
		{
			if(!_versusController.CharacterMeetsRestrictions(characters[i], _params.scriptedBattleID))
			{
				characters.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Fills each of superteamMaxHeroics slots from the team list; playerIconNodes and
	/// playerIconHighlithedNodes need at least that many entries. Slot 0 uses the leader prefab and
	/// drives the leader hub. The array of characters, with null for empty slots, goes to the
	/// modifiers hub.
	/// </summary>
	public void ShowSuperteam()
	{
		if(_app == null) {
			return;
		}
		Profile profile = _app.GetProfile();
		List<CharacterInstance> characters = profile.CharacterManager.OwnedCharacters;
		GlobalConfigManager config = _app.GetGlobalConfig();
		
		bool scrimReached = false;
		
		CharacterInstance[] characterObjects = new CharacterInstance[config.superteamMaxHeroics];
		for(int i = 0; i < config.superteamMaxHeroics; ++i)
		{
			CharacterInstance character = null;
			if (_manager.PlayerData.LocallyModifiedTeam.Count > i) {
				string characterProtoId = _manager.PlayerData.LocallyModifiedTeam[i];
				character = CharacterManager.GetCharacterById(characterProtoId, characters);
			}
			characterObjects[i] = character;

			CharacterStatusData status = null;
			if (character != null)
			{
				status = _manager.PlayerData.TryGetCharacterStatus(character.ID);
	
				HeroPickerItemController heroPicker = playerIconNodes[i].GetComponentInChildren<HeroPickerItemController>();
				// A slot whose current picker already shows the same prototype is left as it is.
				// Health, warnings, arrows and callbacks are only set when the picker is rebuilt.
				if ( heroPicker == null || character.ProtoID != heroPicker.GetCharacterPrototypeID())
				{
					FrameworkHelpers.ClearChildrenUnderRootObject(playerIconNodes[i].transform);
					// The grid is passed as the parent here, and the picker is moved under the
					// slot node just below.
					heroPicker = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(i == 0 ? _pickerLeaderItemPrefab : _pickerItemPrefab, heroScrollGrid);
	
					heroPicker.Setup(gameObject, character, false, false, true);
					heroPicker.drag.scrollView = heroScrollView;
					heroPicker.transform.parent = playerIconNodes[i].transform;
					heroPicker.transform.position = heroPicker.transform.parent.position;// HACK, so it will center since pivot point is at left
					heroPicker.RemoveShardBar();
					if(status != null)
					{
						if(!status.IsDead)
						{
							float maxHp = character.GetMaxHP(character.Rank, character.Level);
							heroPicker.ShowHealthBars(status.Health/maxHp, status.Shields/maxHp);
						}
						else
						{
							// A dead team member gets a red warning instead of health bars.
							heroPicker.addRedWarning();
						}
					}
					else
					{
						heroPicker.ShowHealthBars(1.0f, 0.0f);
					}
					if(_versusController.CharacterMeetsCriteria(character, _params.scriptedBattleID))
					{
						List<IStatusEffect> effects = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(characterObjects[i], _params.scriptedBattleID);
						
						bool buff = false;
						bool debuff = false;
						for(int i1 = 0; i1 < effects.Count; i1++)
						{
							if(effects[i1].GetTag() == CombatAbility.StatusEffectTagType.Buff)
							{
								buff = true;
							}
							else if( effects[i1].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
							{
								debuff = true;
							}
						}
						if(buff && debuff)
						{
							heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.UpAndDown);
						}
						else if(buff)
						{
							heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Up);
						}
						else if(debuff)
						{
							heroPicker.setModifierArrow(true, HeroPickerItemController.HeroPickerArrowType.Down);
						}
					}
					else
					{
						// A member failing the battle criteria gets the same red warning as a dead
						// one.
						heroPicker.addRedWarning();
					}

					if(i == 0)
					{
						TeamLeaderInfoHub.SetLeader(character);
					}
				
					// Overriding characte picker gesture listiner so that when dragging we dont' get this event
					HoldButtonElement holdButton = heroPicker.gameObject.AddMissingComponent<HoldButtonElement>();
					if(holdButton != null) // We should always have this button if it's a heromodify UI
					{
						string characterID = character.GetID();
					
						HoldButtonElement.HoldCallback rollOverCallBack = p =>
						{	
						};
						// Holding a team slot removes that character, which then redraws the grid
						// and the slots.
						HoldButtonElement.HoldCallback HoldCallback = p =>
						{
							OnRemoveHeroFromSuperTeam(characterID);
						};
						holdButton.RegisterHoldCallback(config.touchHoldTime, null, rollOverCallBack, null, HoldCallback);
					}
				
					// A filled slot hides its highlight and disables the empty-slot widget.
					playerIconHighlithedNodes[i].gameObject.SetActive(false);
					playerIconNodes[i].enabled = false;
				}
				
			}
			else 
			{
				// Only the first empty slot is highlighted. With team [a, b] and 5 slots, slot 2
				// is highlighted and slots 3 and 4 are not.
				FrameworkHelpers.ClearChildrenUnderRootObject(playerIconNodes[i].transform);
				playerIconHighlithedNodes[i].gameObject.SetActive(!scrimReached);
				scrimReached = true;
				
				playerIconNodes[i].enabled = true;
				if(i == 0)
				{
					TeamLeaderInfoHub.ClearLeader();
				}
				
			}
		}
		ModifiersInfoHub.UpdateModifiers(characterObjects);
	}

	/// <summary>
	/// Choosing the active type again clears the filter. From A, pressing A gives Unset and
	/// pressing B gives B. The grid is then re-filtered.
	/// </summary>
	protected void setDamageType(BattleManager.DamageType value)
	{
		if(_damageType == value)
		{
			_damageType = BattleManager.DamageType.Unset;
		}
		else
		{
			_damageType = value;
		}
		UpdatePickerGrid();

		int i = 0;
		// Toggles are matched to DamageTypeToSprite by its enumeration order, so both arrays need
		// an entry for each pair. While a filter is active every icon is dimmed to 0.5 alpha and
		// desaturated.
		foreach (KeyValuePair<BattleManager.DamageType, string> pair in UIAnimationUtils.DamageTypeToSprite)
		{
			AffinityToggle[i].gameObject.SetActive(pair.Key == _damageType);
			AffinityToggleIcon[i].alpha = (_damageType == BattleManager.DamageType.Unset) ? 1.0f : 0.5f;
			AffinityToggleIcon[i].Desaturated = !(_damageType == BattleManager.DamageType.Unset);
			i++;
		}
	}

	public void OnDamageTypeA()
	{
		setDamageType(BattleManager.DamageType.DamageTypeA);
	}
	
	public void OnDamageTypeB()
	{
		setDamageType(BattleManager.DamageType.DamageTypeB);
	}
	
	public void OnDamageTypeC()
	{
		setDamageType(BattleManager.DamageType.DamageTypeC);
	}

	/// <summary>
	/// UIToggle.current is the toggle that fired. Turning one on fades the survival info hub out
	/// over 0.15 seconds and selects only the panel whose name matches.
	/// </summary>
	public void ToggleInfoButtonClick()
    {
		bool triggered = UIToggle.current.value;
		string toggledName = UIToggle.current.name;

		if(triggered)
		{
			TweenAlpha.Begin(survivalInfoHub.gameObject, 0.15f, 0);
			for(int i = 0; i < toggleButtons.Length; i++)
			{
				if(toggledName == toggleButtons[i].name )
				{
					
					toggleButtons[i].GetComponent<VersusInfoPanel>().Select();
				}				
				else
				{
					toggleButtons[i].GetComponent<VersusInfoPanel>().Deselect(false);
				}
			}
		}
		else
		{
			// Turning a toggle off restores the default view only when no other toggle is still
			// on.
			bool stillOnNested = false;
			for(int i = 0; i < toggleButtons.Length; i++)
			{
				stillOnNested = (stillOnNested || toggleButtons[i].value);
			}
			
			if(!stillOnNested)
			{
				CloseInfoPanels();
			}
		}
    }
	
	/// <summary>
	/// Reactivates the survival info hub, sets its alpha to 1 and replays its slide-in, then
	/// deselects every panel and turns every toggle off.
	/// </summary>
	public void CloseInfoPanels()
    {
		survivalInfoHub.gameObject.SetActive(true);
		TweenAlpha.Begin(survivalInfoHub.gameObject, 0.01f, 1);
        survivalInfoHub.gameObject.GetComponent<TweenPosition>().ResetToBeginning();
		survivalInfoHub.gameObject.GetComponent<TweenPosition>().PlayForward();

		for(int i = 0; i < toggleButtons.Length; i++)
		{
			toggleButtons[i].GetComponent<VersusInfoPanel>().Deselect(true);
			toggleButtons[i].value = false;
		}
	}

	/// <summary>
	/// Returns the first toggle whose panel has the given type, or null if none does.
	/// </summary>
	public UIToggle GetToggleButton(VersusInfoPanel.InfoPanelType type)
	{
		for (int i = 0; i < toggleButtons.Length; i++)
		{
			if (toggleButtons[i].GetComponent<VersusInfoPanel>().GetPanelType() == type)
			{
				return toggleButtons[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Refuses to start when no team entry resolves to an owned character or when any member's
	/// status says dead, and shows a popup for each case. Otherwise the edited team is flushed and
	/// unlocked before the battle starts for the stored node index.
	/// </summary>
	public void StartBattle()
	{
		if(_manager != null)
		{
			bool hasNoCharacter = true;
			bool teamIncludesDead = false;
			List<CharacterInstance> characters = _app.GetProfile().CharacterManager.OwnedCharacters;
			for(int i = 0, iend=_manager.PlayerData.LocallyModifiedTeam.Count; i < iend; ++i) 
			{
				CharacterInstance character = null;
				if (_manager.PlayerData.LocallyModifiedTeam.Count > i) {
					string characterProtoId = _manager.PlayerData.LocallyModifiedTeam[i];
					character = CharacterManager.GetCharacterById(characterProtoId, characters);
				}
				if(character != null)
				{
					hasNoCharacter = false;
					CharacterStatusData status = null;
					status = _manager.PlayerData.TryGetCharacterStatus(character.ID);
					if(status != null && status.IsDead)
					{
						teamIncludesDead = true;
					}
				}
			}
			if(hasNoCharacter)
			{
				LocalizationManager loc = _app.GetLocalizationManager();
				Helpers.QueueBasicPopup(loc.T("tf_superteam_error_title"), loc.T("tf_superteam_error"), null, null, true);
			}
			else if(teamIncludesDead)
			{
				LocalizationManager loc = _app.GetLocalizationManager();
				Helpers.QueueBasicPopup(loc.T("tf_survival_versus_popup_dead_char_title"), loc.T("tf_survival_versus_popup_dead_char_desc"), null, null, true);
			}
			else
			{
				_manager.FlushTeam();
				_manager.LockLocalTeam = false;
				_manager.StartBattle(_params.nodeIndex);
			}
		}
	}

	public delegate void OnExitTask();

	/// <summary>
	/// Screen arguments parsed from the entry JSON; a missing key leaves its default of null, or 0
	/// for nodeIndex.
	/// </summary>
	public class SurvivalVersusScreenParams
	{
		public RalveRen app;
		public string nodeProtoID;
		public string scriptedBattleID;
		public int nodeIndex;

		public SurvivalVersusScreenParams()
		{
		}

		public SurvivalVersusScreenParams(Json.Value args)
		{
			if (!args["nodeProtoID"].IsNull) {	nodeProtoID = args["nodeProtoID"].AsString; }
			if (!args["scriptedBattleID"].IsNull) {	scriptedBattleID = args["scriptedBattleID"].AsString; }
			if (!args["nodeIndex"].IsNull) { nodeIndex = args["nodeIndex"].AsInt; }
			app = RalveRen.Instance;
		}
	}
}
