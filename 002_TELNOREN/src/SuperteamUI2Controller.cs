/*
 * Builds the super-team assembly screen, which runs in one of two modes: editing the player's own
 * teams or inspecting another profile's teams. OnEnter prepares the room and the mode-specific
 * panels, then Setup picks the team, fills the hero picker and refreshes the slot display. Edits
 * made through drag-and-drop, hold gestures and slot clicks go to the inspected profile's
 * SuperteamManager, with UpdateSuperTeam passed as the callback so the picker and slots are
 * rebuilt. Alliance info for an inspected player arrives asynchronously through HandleEvent.
 * OnExit undoes the listener and drag subscriptions that OnEnter added.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

public class SuperteamUI2Controller : BaseRoomUIController, IEventListener
{
    public delegate void BackButtonCB();

	public delegate void OnExitTask();

	/// <summary>
	/// Invoked before every team edit and once on exit, so subscribers can react before the team
	/// contents change.
	/// </summary>
	public OnExitTask exitTasks;

	private SuperteamScreenParams _params;

	public static readonly string UIKey = "antfarm.superteam";

	public UIWidget infoButton;

	public UILabel teamPowerLabel;

	public SuperteamHeroNameController[] heroNames;

	public UIWidget[] Dividers;

	public UIWidget buttonLeft;

	public UIWidget buttonRight;

	public UIScrollView scrollView;

	public UIGrid heroScrollGrid;

	public UILabel noCharactersLabel;

	private SuperteamWatchtowerRoom _room;
    /// <summary>
    /// Cleared to null in OnExit and fetched again in OnEnable and OnEnter.
    /// </summary>
    private RalveRen _app;
    private GameObject _pickerItemPrefab;
    private string heroPickerPrefabName = Files.heroPrefab_95;
	public UIPanel statsPanel;

	private bool _statsVisible;

	/// <summary>
	/// When false, paging and team-button clicks leave the shown team unchanged, although the
	/// button highlight still updates.
	/// </summary>
	public bool paging = true;

	private TextEntryWrapper _textEntryWrapper;

	/// <summary>
	/// Counts owned characters left out of the picker on the last rebuild because they are locked,
	/// already in the current team or filtered out by damage type.
	/// </summary>
	private int _numAssignedCharacters;

	/// <summary>
	/// Set by the picker scroll view's drag events so that a short hold during a drag does not open
	/// a hero profile.
	/// </summary>
	private bool _isScrollingSuperheroesList;

	private string _oldSuperteamName = string.Empty;

	private UITopBarHub _topBar;

	/// <summary>
	/// Cleared every frame in Update, so add and remove actions run at most once per frame.
	/// </summary>
	private bool changingTeam;

	/// <summary>
	/// Unset means no affinity filter, so the picker lists characters of every damage type.
	/// </summary>
	private BattleManager.DamageType _damageType;

	public UISprite[] AffinityToggle;
	public UISprite[] AffinityToggleIcon;

	public UIButton[] teamButtons;

	public UIButton[] bondButtons;

	public UIWidgetContainer HeroScrollListContainer;

	[Header("Inspect")]
	[SerializeField] 
	private UISprite PlayerInspect;

	[SerializeField]
	private UILabel PlayerName;

	[SerializeField]
	private UILabel PlayerLevel;

	[SerializeField]
	private UILabel TrophiesCount;

	[SerializeField]
	private UISprite LeagueIcon;

	[SerializeField]
	private UILabel AllianceName;

	[SerializeField]
	private UIWidget AllianceIcon;

	public UIButton HeroesButton;

	private HeroLibraryUIController _heroLibraryController;

	public void Awake()
	{
		// Left pivot with a position reset keeps the list anchored at its start.
		scrollView.contentPivot = UIWidget.Pivot.Left;
		scrollView.ResetPosition();
	}

	private void OnEnable()
	{
		_app = RalveRen.Instance;
		
		if (_app != null)
		{
			LocalizationManager localizationManager = _app.GetLocalizationManager();
			string uiTopBarTitle = localizationManager.T("tf_teamassembly");

			// When inspecting someone else, the title becomes a localized variant that carries
			// that player's name.
			if (!_app.GetHeroLibraryUIController().IsMyProfileInspecting())
			{
				uiTopBarTitle = localizationManager.T("tf_teamassembly_inspect", "name", _app.GetHeroLibraryUIController().CurrentProfileInspecting.ProfileData.Name);
			}

			UITopBarHub.UITopBarParams uiTopBarParams = new UITopBarHub.UITopBarParams
            {
                name = uiTopBarTitle,
                includeNativeShare = true
            };
            // An empty currency list, so the top bar shows no currencies.
            uiTopBarParams.currencies = new List<string>();
			
			_topBar = UITopBarHub.Show(uiTopBarParams);
			_topBar.hideInfo();
			// Makes the Home button reset inspection to the player's own profile before leaving.
			_topBar.OnHomePreFunction = preHomeAction;
		}
	}

	private void OnDisable()
	{
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
	}

	protected override void OnEnter(int direction, object param)
	{
		SetRoom(SuperteamWatchtowerRoom.RoomName);
		_room = GetWatchtowerRoom<SuperteamWatchtowerRoom>();

		if (_room == null)
		{
			// With no room there is nothing to show, so no listener is registered and Setup is not
			// run.
			return;
		}

		_room.SpawnDefault();

		_pickerItemPrefab = Resources.Load(heroPickerPrefabName) as GameObject;

		_app = RalveRen.Instance;
		_heroLibraryController = _app.GetHeroLibraryUIController();
		// Refreshes the inspected profile's local superteam data before any team is read.
		_heroLibraryController.CurrentProfileInspecting.SuperteamManager.UpdateLocalCopy();

		if (_heroLibraryController.IsMyProfileInspecting())
		{
			PlayerInspect.gameObject.SetActive(false);
			HeroScrollListContainer.gameObject.SetActive(true);

			// Drag start and finish drive _isScrollingSuperheroesList; OnExit removes these same
			// handlers under the same own-profile condition.
			UIScrollView scrollView = HeroScrollListContainer.gameObject.GetComponentInChildren<UIScrollView>();
			_isScrollingSuperheroesList = false;
			scrollView.onDragStarted += OnStartScrollingSuperheroesList;
			scrollView.onDragFinished += OnFinishScrollingSuperheroesList;
		}
		else
		{
			PlayerInspect.gameObject.SetActive(true);
			HeroScrollListContainer.gameObject.SetActive(false);

			PlayerName.text = _heroLibraryController.CurrentProfileInspecting.ProfileData.Name;
			PlayerLevel.text = _app.GetLocalizationManager().T("tf_herolevel_levelbar", "value", _heroLibraryController.CurrentProfileInspecting.ProfileData.Level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));

			Dictionary<string, long> currencies = _heroLibraryController.CurrentProfileInspecting.ProfileData.Currencies;
			if (currencies.ContainsKey(Currency.VictoryPoints))
			{
				TrophiesCount.text = currencies[Currency.VictoryPoints].ToString("N0");
			}

			// The league icon comes from the ladder entry for this trophy count and PvP rank; if
			// no entry matches, the icon keeps its previous sprite.
			long trophyCount = _heroLibraryController.CurrentProfileInspecting.ProfileData.GetCurrencyRaw(Currency.VictoryPoints);
			int rank = _heroLibraryController.CurrentProfileInspecting.PvPMatchManager.matchData.rank;

			ArenaLadderData arenaLadderData = _app.GetProgressionDataManager().ArenaLadderData;
			ArenaLadderData.ArenaLadderEntry ladderEntry = arenaLadderData.GetLadderEntry((int)trophyCount, rank);

			if (ladderEntry != null)
			{
				LeagueIcon.spriteName = ladderEntry.Icon;
			}

			string playerAllianceID = _heroLibraryController.CurrentProfileInspecting.GetID();

			// The alliance name is cleared first; it is filled only when the alliance info event
			// arrives.
			AllianceName.text = string.Empty;

			if (playerAllianceID != null)
			{
				_app.GetAllianceController().GetUserAllianceInfo(playerAllianceID);
			}
		}

		// Registered in both modes so the asynchronous alliance reply can reach HandleEvent.
		_app.GetEventManager().AddListener(this, AllianceController.OnGetUserAllianceInfo);

		Setup(param);
	}

	private void OnGetAllianceInfoCallback(AllianceInfoData currentAllianceInfo)
	{
		AllianceName.text = currentAllianceInfo.name;		
		Helpers.CreateEmblemUIElement(AllianceIcon, currentAllianceInfo.emblem);
	}

	public void Setup(object param)
	{
		SuperteamScreenParams screenParams = param as SuperteamScreenParams;
		// Without valid params, the default constructor chooses the last used or first valid team
		// for the player's own profile, and index 0 otherwise.
		_params = ((screenParams != null) ? screenParams : new SuperteamScreenParams());

		SetupTeamButtons();
		SetupBondButtons();
		SetupHeroesButton();

		// For the own profile the passed index already equals _params.superteamIndex, so
		// OnTeamClicked only updates the button highlight. For an inspected profile it switches to
		// the stored inspected team when that team differs.
		if (_heroLibraryController.IsMyProfileInspecting())
		{
			OnTeamClicked(_params.superteamIndex);
		}
		else
        {
			OnTeamClicked(_heroLibraryController.CurrentTeamInspecting);
		}

		// Wraps the index into range before any team is read and, for the own profile, stores it
		// as the last used team.
		NormalizeSuperteamIndex();
		PopulatePickerGrid();
		UpdateAffinityToggles();
		UpdateSuperteamDisplay();
		SetStatsVisible(_statsVisible);
	}

	protected override void OnExit(int direction)
	{
		base.OnExit(direction);

		_app.GetTrackingManager().SuperteamUIControllerDeActive();

		// Only the player's own teams are saved back through UpdateSuperteams; inspected profiles
		// are read-only here.
		if (_app != null && _heroLibraryController != null && _heroLibraryController.IsMyProfileInspecting() && _app.GetProfile() != null && _app.GetProfile().SuperteamManager != null)
		{
			_app.GetProfile().SuperteamManager.UpdateSuperteams();
		}

		if (exitTasks != null)
		{
			exitTasks();
		}

		if (_app != null && _app.GetEventManager() != null)
        {
			_app.GetEventManager().DetachListener(this, AllianceController.OnGetUserAllianceInfo);
		}

		_app = null;

		if (_heroLibraryController.IsMyProfileInspecting())
        {
			UIScrollView scrollView = HeroScrollListContainer.gameObject.GetComponentInChildren<UIScrollView>();
			scrollView.onDragStarted -= OnStartScrollingSuperheroesList;
			scrollView.onDragFinished -= OnFinishScrollingSuperheroesList;
		}
	}

	/// <summary>
	/// Only the alliance-info event is acted on, and its data is assumed to be an AllianceInfoData.
	/// The method returns false for every event.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string eventName = evt.GetName();

		if (eventName.Equals(AllianceController.OnGetUserAllianceInfo))
		{
			AllianceInfoData allianceInfo = (AllianceInfoData)evt.GetData();

			OnGetAllianceInfoCallback(allianceInfo);
		}

		return false;
	}

	private void SetStatsVisible(bool visible)
	{
		statsPanel.gameObject.SetActive(visible);
		_statsVisible = visible;
	}

	private void UpdateSuperteamDisplay()
	{
		IProfile profile = _heroLibraryController.CurrentProfileInspecting;
		SuperteamInstance superteamInstanceByIndex = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);

		UpdateSuperteamLabelPowerLabel(profile, superteamInstanceByIndex.Name, superteamInstanceByIndex);

		// Paging arrows appear only when the profile has more than one team.
		bool showSuperteamSwitchButtons = profile.SuperteamManager.TeamsTotal > 1;
		buttonLeft.gameObject.SetActive(showSuperteamSwitchButtons);
		buttonRight.gameObject.SetActive(showSuperteamSwitchButtons);

		infoButton.gameObject.SetActive(true);

		_room.SpawnSuperteam(superteamInstanceByIndex);

		// Each of the fixed slots gets its character, or a null ID when the slot is empty. Only
		// filled slots get a click action that opens the hero profile.
		for (int i = 0; i < SuperteamManager.CharactersPerSuperteam; i++)
		{
			CharacterInstance characterInstance = superteamInstanceByIndex.GetCharacter(profile.CharacterManager.OwnedCharacters, i);
			string characterID = null;
			Action<string> characterClickAction = null;

			if (characterInstance != null)
			{
				characterID = characterInstance.ID;
				characterClickAction = delegate(string charID)
				{
					UIHeroProfileHub.Show(charID);
				};
			}

			heroNames[i].SetCharacter(_pickerItemPrefab, characterID, i, OnRemoveHeroFromSuperTeam, characterClickAction);
		}

		if (superteamInstanceByIndex.Heroes != null && superteamInstanceByIndex.Heroes.Count > 0)
		{
			// Divider k is shown only when slots k and k+1 both hold non-empty hero IDs. For
			// example, heroes ["a", "", "c", "d"] show only the third divider.
			Dividers[0].gameObject.SetActive(superteamInstanceByIndex.Heroes.Count > 1 && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[0]) && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[1]));
			Dividers[1].gameObject.SetActive(superteamInstanceByIndex.Heroes.Count > 2 && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[1]) && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[2]));
			Dividers[2].gameObject.SetActive(superteamInstanceByIndex.Heroes.Count > 3 && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[2]) && !string.IsNullOrEmpty(superteamInstanceByIndex.Heroes[3]));
		}
		else
		{
			Dividers[0].gameObject.SetActive(false);
			Dividers[1].gameObject.SetActive(false);
			Dividers[2].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets the label to the team's power, formatted with the current culture. The name argument is
	/// not used.
	/// </summary>
	private void UpdateSuperteamLabelPowerLabel(IProfile profile, string name, SuperteamInstance superteam)
	{
		teamPowerLabel.text = superteam.GetPower(profile.CharacterManager.OwnedCharacters).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
	}

	public void OnLeftClicked()
	{
		if (paging)
		{
			_params.superteamIndex--;
			NormalizeSuperteamIndex();
			UpdateSuperTeam();
		}
	}

	public void OnRightClicked()
	{
		if (paging)
		{
			_params.superteamIndex++;
			NormalizeSuperteamIndex();
			UpdateSuperTeam();
		}
	}

	/// <summary>
	/// Wraps the team index by one step in either direction. With 3 teams, paging left from 0 gives
	/// -1, then 3 + -1 = 2, and 2 % 3 = 2. Paging right from 2 gives 3, and 3 % 3 = 0. Mathf.Max
	/// keeps the modulo from dividing by zero when there are no teams, which yields 0.
	/// </summary>
	private void NormalizeSuperteamIndex()
	{
		IProfile profile = _heroLibraryController.CurrentProfileInspecting;

		if (_params.superteamIndex < 0)
		{
			_params.superteamIndex = profile.SuperteamManager.TeamsTotal + _params.superteamIndex;
		}

		_params.superteamIndex = _params.superteamIndex % Mathf.Max(profile.SuperteamManager.TeamsTotal, 1);

		if (_heroLibraryController.IsMyProfileInspecting())
		{
			profile.SuperteamManager.SetLastUsedSuperteamIndex(_params.superteamIndex);
		}
	}

	public override void OnBackClicked()
	{
		// Inspection returns to the player's own profile and team 0 before the screen is left.
		_heroLibraryController.CurrentTeamInspecting = 0;
		_app.GetHeroLibraryUIController().SetProfileToInspect(_app.GetProfile());
		_app.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack);
	}

	protected void Update()
	{
		if (_textEntryWrapper != null)
		{
			// Drives the active text entry each frame and releases it once finished, which allows
			// a new rename to start.
			_textEntryWrapper.Update();
			if (_textEntryWrapper.IsFinished)
			{
				_textEntryWrapper = null;
			}
		}

		// Re-arms the once-per-frame guard used by the add and remove handlers.
		changingTeam = false;
	}

	public void OnTeamNameClicked()
	{
		// Only one text entry at a time, and renaming is limited to the player's own teams.
		if (_textEntryWrapper == null && _heroLibraryController.IsMyProfileInspecting())
		{
			_textEntryWrapper = new TextEntryWrapper(teamPowerLabel, OnSuperteamRename, true);

			IProfile profile = _heroLibraryController.CurrentProfileInspecting;
			SuperteamInstance superteamInstanceByIndex = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);

			// Kept so that an empty rename can fall back to the previous name.
			_oldSuperteamName = superteamInstanceByIndex.Name;

			UpdateSuperteamLabelPowerLabel(profile, string.Empty, superteamInstanceByIndex);
		}
	}

	private void OnSuperteamRename(string newName)
	{
		IProfile profile = _heroLibraryController.CurrentProfileInspecting;
		int maxProfileNameLength = _app.GetGlobalConfig().maxProfileNameLength;

		// Truncates to the configured maximum length. With a maximum of 12, a 20-character name
		// keeps its first 12 characters.
		newName = newName.Substring(0, Mathf.Min(newName.Length, maxProfileNameLength));

		// An empty result skips the rename and keeps the stored name.
		if (newName != null && newName.Length > 0)
		{
			profile.SuperteamManager.ChangeSuperteamName(_params.superteamIndex, newName);
		}
		else
		{
			newName = _oldSuperteamName;
		}

		SuperteamInstance superteamInstanceByIndex = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);
		UpdateSuperteamLabelPowerLabel(profile, newName, superteamInstanceByIndex);
	}

	public void OnDropHeroOn(string characterID, GameObject surface)
	{
		if (!_heroLibraryController.IsMyProfileInspecting())
		{
			return;
		}

		if (exitTasks != null)
		{
			exitTasks();
		}

		IProfile profile = _heroLibraryController.CurrentProfileInspecting;
		SuperteamInstance superteamInstance = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);

		bool foundSlot = false;
		bool changedCharacter = false;
		int slotSignificanceTeamLeader = _app.GetGlobalConfig().slotSignificanceTeamLeader;

		// Looks for the slot whose drag target is the drop surface. A drop there adds the hero
		// unless that slot already holds it; in that case foundSlot stays false.
		for (int i = 0; i < heroNames.Length && !foundSlot; i++)
		{
			if (heroNames[i].dragTarget.gameObject == surface)
			{
				if (superteamInstance == null || superteamInstance.GetIndexForCharacter(characterID) != i)
				{
					// UpdateSuperTeam is passed as the manager's completion callback.
					profile.SuperteamManager.AddCharacterToSuperteam(_params.superteamIndex, i, characterID, UpdateSuperTeam);

					// The slot index configured as team leader plays a distinct sound.
					string soundName = (i == slotSignificanceTeamLeader) ? "AddCharacterToLeadSlot" : "AddCharacterToNormalSlot";
					_app.GetUISoundManager().PlaySound(soundName);

					foundSlot = true;
					changedCharacter = true;
				}
			}
		}

		// If no slot took the hero, including a drop back onto its own slot, a hero already in the
		// team is removed.
		if (!foundSlot && superteamInstance.ContainsCharacter(characterID))
		{
			profile.SuperteamManager.RemoveCharacterFromSuperteam(_params.superteamIndex, characterID, UpdateSuperTeam);
			_app.GetUISoundManager().PlaySound("RemoveCharacter");

			changedCharacter = true;
		}

		// The picker and slots are also rebuilt right away, in addition to the callback given to
		// the manager.
		if (changedCharacter)
		{
			PopulatePickerGrid();
			UpdateSuperteamDisplay();
		}
	}

	public void OnRemoveHeroFromSuperTeam(string characterID)
	{
		if (!_heroLibraryController.IsMyProfileInspecting())
		{
			// On an inspected profile, tapping a slot only opens that hero's profile.
			UIHeroProfileHub.Show(characterID);
			return;
		}

		if (changingTeam)
        {
			return;
		}

		changingTeam = true;

		if (exitTasks != null)
		{
			exitTasks();
		}

		IProfile profile = _heroLibraryController.CurrentProfileInspecting;
		SuperteamInstance superteamInstance = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);
		if (superteamInstance.ContainsCharacter(characterID))
		{
			profile.SuperteamManager.RemoveCharacterFromSuperteam(_params.superteamIndex, characterID, UpdateSuperTeam);
			_app.GetUISoundManager().PlaySound("RemoveCharacter");
		}
	}

	public void UpdateSuperTeam()
	{
		// Skips the rebuild when the grid reference is null.
		if (heroScrollGrid == null)
		{
			return;
		}

		PopulatePickerGrid();
		UpdateSuperteamDisplay();
	}

	private void OnAddHeroToSuperTeam(HeroPickerItemController.HeroPickerOnClickData data)
	{
		if (!_heroLibraryController.IsMyProfileInspecting())
		{
			return;
		}

		if (changingTeam)
		{
			return;
		}

		changingTeam = true;

		if (exitTasks != null)
		{
			exitTasks();
		}

		IProfile profile = _heroLibraryController.CurrentProfileInspecting;
		SuperteamInstance superteamInstance = profile.SuperteamManager.GetSuperteamInstanceByIndex(_params.superteamIndex);

		bool foundEmptySlot = false;
		int slotSignificanceTeamLeader = _app.GetGlobalConfig().slotSignificanceTeamLeader;

		// Fills the first slot with no character, and only when the hero is not already in the
		// team. If every slot is full, nothing happens.
		for (int i = 0; i < heroNames.Length && !foundEmptySlot; i++)
		{
			if (heroNames[i].CharacterID == null && superteamInstance.GetIndexForCharacter(data.CharacterID) == -1)
			{
				profile.SuperteamManager.AddCharacterToSuperteam(_params.superteamIndex, i, data.CharacterID, UpdateSuperTeam);

				string soundName = (i == slotSignificanceTeamLeader) ? "AddCharacterToLeadSlot" : "AddCharacterToNormalSlot";
				_app.GetUISoundManager().PlaySound(soundName);

				foundEmptySlot = true;
			}
		}
	}

	private void OnFinishScrollingSuperheroesList()
	{
		_isScrollingSuperheroesList = false;
	}

	private void OnStartScrollingSuperheroesList()
	{
		_isScrollingSuperheroesList = true;
	}

	/// <summary>
	/// Sorts by power, highest first, with ties ordered by name. Powers 500 and 300 give 300 - 500
	/// = -200, so the 500-power character comes first.
	/// </summary>
	private int SortCharacterByPower(CharacterInstance x, CharacterInstance y)
	{
		int order = y.GetPower() - x.GetPower();
		//if 2 characters have the same power, sort them alphabetically
		if (order == 0)
		{
			order = x.GetName().CompareTo(y.GetName());
		}
		return order;
	}

	public void PopulatePickerGrid()
	{
		// The picker list is hidden when inspecting another profile, so there is nothing to build.
		if (!_heroLibraryController.IsMyProfileInspecting())
		{
			return;
		}

		IProfile profile = _heroLibraryController.CurrentProfileInspecting;

		_numAssignedCharacters = 0;
		// Old picker items are destroyed before the grid is rebuilt.
		FrameworkHelpers.ClearChildrenUnderRootObject(heroScrollGrid.transform);
		UIScrollView heroScrollView = this.gameObject.GetComponentInChildren<UIScrollView>();
		// Shown first and hidden as soon as one character is added, so it remains visible only
		// when the list is empty.
		noCharactersLabel.gameObject.SetActive(true);

		List<CharacterInstance> sortedCharacters = new List<CharacterInstance>(profile.CharacterManager.OwnedCharacters);
		sortedCharacters.Sort(SortCharacterByPower);

		for (int i = 0, last = sortedCharacters.Count; i < last; i++)
		{
			CharacterInstance characterInstance = sortedCharacters[i];
			// Lists unlocked characters that are not in the current team (checked against the
			// player's own SuperteamManager) and that match the damage-type filter, if one is set.
			if (characterInstance.IsUnlocked() && !_app.GetProfile().SuperteamManager.IsCharacterInSuperteam(characterInstance.GetID(), _params.superteamIndex) && (_damageType == BattleManager.DamageType.Unset || characterInstance.GetDamageType() == _damageType))
			{
				HeroPickerItemController heroPickerItemController = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerItemPrefab, heroScrollGrid);
				heroPickerItemController.Setup(this.gameObject, characterInstance, false, false, true);
				heroPickerItemController.drag.scrollView = heroScrollView;
				heroPickerItemController.transform.parent = heroScrollGrid.transform;
                heroPickerItemController.RemoveShardBar();

				HoldButtonElement element = heroPickerItemController.gameObject.AddMissingComponent<HoldButtonElement>();
				// Hold gestures are registered only after the player has seen the FTUEEnd flag.
				if (element != null && _app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEEnd))
				{
					// Copied to a local so each item's callbacks keep their own character ID.
					string characterID = characterInstance.GetID();
					HoldButtonElement.HoldCallback shortHoldCallBack = delegate(object p)
					{
						if (!_isScrollingSuperheroesList)
						{
							UIHeroProfileHub.Show(characterID, false, false);
						}
					};
					// A long hold adds the character to the first free slot, the same as a picker
					// click.
					HoldButtonElement.HoldCallback longHoldCallBack = delegate(object p)
					{
						HeroPickerItemController.HeroPickerOnClickData data = new HeroPickerItemController.HeroPickerOnClickData();
						data.CharacterID = characterID;
						data.JustUnlocked = false;
						OnAddHeroToSuperTeam(data);
					};
					element.RegisterHoldCallback(_app.GetGlobalConfig().touchHoldTime, null, shortHoldCallBack, null, longHoldCallBack);
				}
				noCharactersLabel.gameObject.SetActive(false);
			}
			else
			{
				_numAssignedCharacters++;
			}
		}

		// After the rebuild, the grid is repositioned and the scroll view's bounds are
		// recalculated. The view is then scrolled by a tiny amount.
		heroScrollGrid.repositionNow = true;
		heroScrollGrid.Reposition();
		heroScrollView.InvalidateBounds();
		heroScrollView.Scroll(-0.001f);
	}

	public void OnStatsClick()
	{
		SetStatsVisible(!_statsVisible);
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
	/// Works as a toggle: choosing the active type again clears the filter back to Unset.
	/// </summary>
	protected void setDamageType(BattleManager.DamageType value)
	{
		if (_damageType == value)
		{
			_damageType = BattleManager.DamageType.Unset;
		}
		else
		{
			_damageType = value;
		}

		PopulatePickerGrid();
		UpdateAffinityToggles();
	}

	private void UpdateAffinityToggles()
	{
		// The toggle arrays are indexed in the enumeration order of DamageTypeToSprite. Each
		// entry's highlight shows only when its type is selected. Icons are full and coloured with
		// no filter, or half-transparent and desaturated while a filter is active.
		int i = 0;
		foreach (KeyValuePair<BattleManager.DamageType, string> pair in UIAnimationUtils.DamageTypeToSprite)
		{
			AffinityToggle[i].gameObject.SetActive(pair.Key == _damageType);
			AffinityToggleIcon[i].alpha = (_damageType == BattleManager.DamageType.Unset) ? 1f : 0.5f;
			AffinityToggleIcon[i].Desaturated = (_damageType != BattleManager.DamageType.Unset);
			i++;
		}
	}

	private void SetupTeamButtons()
    {
		for (int j = 0; j < teamButtons.Length; j++)
		{
			// When inspecting a profile with at most one team, the team buttons are hidden.
			if (!_heroLibraryController.IsMyProfileInspecting() && _heroLibraryController.CurrentProfileInspecting.SuperteamManager.TeamsTotal <= 1)
			{
				if (teamButtons[j] != null)
				{
					teamButtons[j].gameObject.SetActive(false);
				}
			}
			else if (teamButtons[j] != null)
			{
				teamButtons[j].onClick.Clear();
				// Each closure captures its own copy of j, because the loop variable is shared
				// across iterations.
				int index = j;
				teamButtons[j].onClick.Add(new EventDelegate(delegate ()
				{
					OnTeamClicked(index);
				}));
			}
			else
			{
				LoggingManager.LogError("VersusUIHub: (SetupTeamButtons) Empty button");
			}
		}
	}

	public void OnTeamClicked(int teamNum)
	{
		IProfile profile = _heroLibraryController.CurrentProfileInspecting;

		// Switches only when paging is enabled, the index exists and it differs from the current
		// team. Listeners are then notified of the new index through the event manager.
		if (paging && teamNum < profile.SuperteamManager.TeamsTotal && _params.superteamIndex != teamNum)
		{
			_params.superteamIndex = teamNum;
			_heroLibraryController.CurrentTeamInspecting = teamNum;
			NormalizeSuperteamIndex();
			UpdateSuperTeam();
			_app.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIController.UpdateCurrentSuperteamIndexEvent, teamNum));
		}

		// Highlights the button matching teamNum, even when no switch happened.
		for( int j = 0; j < teamButtons.Length; j++)
        {
			teamButtons[j].SetSpriteName(j == teamNum ? "btn_chat_on" : "btn_chat");
		}
	}

	public void OnTeamSynergyClicked()
    {
		TeamSynergyPopupHub.Show(_app, _params.superteamIndex);
    }

	private void SetupBondButtons()
	{
		for (int j = 0; j < bondButtons.Length; j++)
		{
			if (bondButtons[j] != null)
			{
				bondButtons[j].onClick.Clear();
				int index = j;
				bondButtons[j].onClick.Add(new EventDelegate(delegate ()
				{
					OnBondClicked(index);
				}));
			}
			else
			{
				LoggingManager.LogError("VersusUIHub: (SetupBondButtons) Empty button");
			}
		}
	}

	public void OnBondClicked(int index)
	{
		BondPopupHub.Show(_app, _params.superteamIndex, index);
	}

	public void OnHeroesClicked()
    {
		HeroLibraryHub.Show(_heroLibraryController.CurrentProfileInspecting);
	}

	private void SetupHeroesButton()
	{
		// The Heroes button appears only when inspecting another profile that has more than one
		// team.
		bool show = !_heroLibraryController.IsMyProfileInspecting() && _heroLibraryController.CurrentProfileInspecting.SuperteamManager.TeamsTotal > 1;
		HeroesButton.gameObject.SetActive(show);
	}

	private void preHomeAction()
	{
		_app.GetHeroLibraryUIController().SetProfileToInspect(_app.GetProfile());
	}

	/// <summary>
	/// Screen arguments; only superteamIndex is read in this controller.
	/// </summary>
	public class SuperteamScreenParams
	{
		public int superteamIndex;

		public bool isBattle;

		public bool isLocked;

		public string pvpBattleInstanceID = string.Empty;

		public string scriptedBattleID = string.Empty;

		public SuperteamScreenParams()
		{
			// Reads the global instance. A profile other than the player's own keeps index 0.
			IProfile profile = RalveRen.Instance.GetHeroLibraryUIController().CurrentProfileInspecting;
			if(RalveRen.Instance.GetHeroLibraryUIController().IsMyProfileInspecting())
				superteamIndex = profile.SuperteamManager.GetLastUsedOrFirstValidSuperteam(profile.CharacterManager.OwnedCharacters);
		}
	}
}
