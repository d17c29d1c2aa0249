/*
 * Shows a character's skill list beside a detail panel for the chosen skill, and sends upgrade
 * requests for that skill. OnEnter reads the route parameters, builds one element per qualifying
 * move under SkillGrid and selects a starting skill. Later changes arrive through three events,
 * and each of them calls SelectSkill to redraw the panel. SelectSkill either writes the level list
 * itself (Icon section) or passes the work to UpdateUpgradePanel and UpdateMaterialsRequired for
 * the cost, requirement and material views. Before the player leaves for another screen or spends
 * currency, the current skill and section are stored as this screen's return data, so OnEnter can
 * reopen the same view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class SkillTreeHub : BaseRoomUIController, IEventListener
{
	/// <summary>
	/// Key used both in the URL built by Show and when storing return data in
	/// UpdateLastUIToComeBack, so both refer to this screen.
	/// </summary>
	public static readonly string UIKey = "hero.profileV2.skilltree";
	/// <summary>
	/// These three event names are registered in OnEnter, detached in OnExit, and handled the same
	/// way by HandleEvent.
	/// </summary>
	public static readonly string SkillTreeSelectElementEvent = "SkillTreeSelectElementEventName";
	public static readonly string SkillTreeUpdateElementEvent = "SkillTreeUpdateElementEventName";
	public static readonly string SkillUpgradedEvent = "SkillUpgradedEventEventName";
	/// <summary>
	/// NGUI color tag added to the level list. It is never closed, so everything after it in the
	/// label is drawn gray.
	/// </summary>
	public static readonly string GRAYCOLOR = "[808080FF]";
	
	public UIWidget ExtraSectionPanelInfo;

	public UILabel ExtraSectionDesc;

	public UILabel RequirementLabel;

	public CurrencyButton UpgradeButton;

	public UIButton UpgradeLegendaryButton;

	public UILabel PanelTitle;

	public UILabel PanelDesc;

	public UIScrollView ScrollView;

	public UILabel LvlDesc;

	/// <summary>
	/// Enabled only while the selected skill is ascended. LevelUpPanelItems always get the opposite
	/// state in SelectSkill.
	/// </summary>
	public List<UIWidget> LegendaryPanelItems = new List<UIWidget>();

	public List<UIWidget> LevelUpPanelItems = new List<UIWidget>();

	public UIScrollView SkillScrollView;

	public UIGrid SkillGrid;

	public GameObject SkillElementTemplate;

	public GameObject ExtraCostMaterialTemplate;

	public UIGrid ExtraCostGrid;

	/// <summary>
	/// Prototype id of the opened character, which every controller query is keyed on. _characterId
	/// is the instance id, used for profile lookups, the upgrade request and the route data.
	/// </summary>
	private string _characterProtoId;
	private string _characterId;

	private RalveRen _app;
	private UITopBarHub _topBar;
	private LocalizationManager _loc;
	private EventManager _eventMgr;
	private HeroSkillTreeController _controller;
	private HeroRankUpController _rankController;
	private HeroLevelUpUC _heroLevelController;
	private HeroGearController _gearController;

	/// <summary>
	/// Filled in OnEnter in move order. SelectSkill marks the selection on each element, and OnExit
	/// starts destroying each one.
	/// </summary>
	private List<SkillTreeElementHub> _skillElements = new List<SkillTreeElementHub>();

	/// <summary>
	/// Opens the screen with an empty skillID and no section key, so OnEnter picks the default
	/// skill and the Icon section.
	/// </summary>
	public static void Show(string characterId)
    {
		RalveRen.Instance.GetURLHandler().HandleURL(
			string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&characterID={3}&skillID={4}",
  				UIKey, UITransitionManager.Transition.None, UILayerEnums.DefaultScreenLayer, characterId, string.Empty));
    }

	protected override void OnEnter(int direction, object param)
    {
		
		Json.Value paramData = param as Json.Value;
		_characterId = paramData["characterID"].AsString;
		string skillId = paramData["skillID"].AsString;
		// Show's URL has no such key. UpdateLastUIToComeBack writes it so a return reopens the
		// stored section.
		string defaultPanelString = paramData["SkillTreeElementSectionSelected"].AsString;

		SkillTreeElementHub.SkillTreeElementSectionSelected skillType = SkillTreeElementHub.SkillTreeElementSectionSelected.Icon;

		if (!string.IsNullOrEmpty(defaultPanelString))
		{
			// Case-insensitive parse of the stored enum name. A name that matches no member makes
			// Enum.Parse throw.
			skillType = (SkillTreeElementHub.SkillTreeElementSectionSelected) System.Enum.Parse(typeof(SkillTreeElementHub.SkillTreeElementSectionSelected), defaultPanelString, true);
		}

		_app = RalveRen.Instance;

		_rankController = _app.GetHeroRankUpController();
		_heroLevelController = _app.GetHeroLevelUpController();
		_gearController = _app.GetHeroGearController();

		// The character must exist in the profile, because its ProtoID keys all later controller
		// calls.
		CharacterInstance character = _app.GetProfile().CharacterManager.GetCharacterById(_characterId);
		_characterProtoId = character.ProtoID;

		_controller = _app.GetSkillTreeController();

		SetRoom(HeroesWatchtowerRoom.RoomName, new HeroesWatchtowerRoomParams() { characterID = _characterId });


		_loc = _app.GetLocalizationManager();
		_eventMgr = _app.GetEventManager();
		_eventMgr.AddListener(this, SkillTreeSelectElementEvent);
		_eventMgr.AddListener(this, SkillTreeUpdateElementEvent);
		_eventMgr.AddListener(this, SkillUpgradedEvent);

		// A top bar left from an earlier entry is removed before a new one is created.
		if (_topBar != null)
			_topBar.Remove();

		UITopBarHub.UITopBarParams uiTopBarParam = new UITopBarHub.UITopBarParams()
		{
			name = _loc.T("tf_skilltree_topbar_title", new string[] { "name", _loc.T(character.GetName()) }),
			includeNativeShare = true,
			currencies = new List<string>() { Currency.HeroPoints },

		};

		_topBar = UITopBarHub.Show(uiTopBarParam);
		
		List<MoveModel> skills = character.moveList;

		for (int i = 0; i < skills.Count; i++)
		{
			MoveModel model = skills[i];
			// Keeps moves whose type is not Other, and also keeps passive moves even when their
			// type is Other.
			if (model.AbilityType != CombatAbility.AbilityMoveType.Other || model.IsPassive())
			{
				GameObject clone = GameObject.Instantiate(SkillElementTemplate.gameObject);

				clone.SetActive(true);

				// Parenting the clone under SkillGrid and resetting its local position and scale
				// lets the grid's Reposition lay it out.
				clone.transform.parent = SkillGrid.transform;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;



				SkillTreeElementHub script = clone.GetComponent<SkillTreeElementHub>();
				script.Setup(_app, _characterProtoId, skills[i]);
				_skillElements.Add(script);

				// During the tutorial, until FTUEEnd has been seen, the first move's level-up
				// button gets a named highlight. This happens only when the move at index 0 passed
				// the filter above.
				if (_app.GetGlobalConfig().enableFTUE && i == 0 && !_app.GetProfile().ProfileData.HasSeen("FTUEEnd"))
				{
					UIHighlight highlight = clone.transform.FindChild("Offset").
					FindChild("LevelUpSection").FindChild("LevelUpButton").gameObject.AddComponent<UIHighlight>();
					highlight.highlightName = "FirstSkillSelectButton";
				}

			}
		}
		
		if (skills.Count > 0)
		{
			// With no skill requested, the scan runs from the end and overwrites skillId, so the
			// lowest index with ShowInAbilitySelectList set wins. For example, flags false, true,
			// true pick index 1. If no move has the flag, skillId stays empty.
			if (string.IsNullOrEmpty(skillId))
			{
				for (int i = skills.Count - 1; i >= 0; i--)
				{
					if (skills[i].ShowInAbilitySelectList)
					{
						skillId = skills[i].Id;
					}
				}
			}

			SelectSkill(skillId, skillType);

		}

		

		// The list stays invisible until the delayed Reposition runs, so the elements are not seen
		// before the grid arranges them.
		SkillScrollView.panel.alpha = 0;

		StartCoroutine(_app.DoAfterFrames(2, () => {
			

			Reposition();
			SkillScrollView.panel.alpha = 1;
			
		}));

		if (_app.GetGlobalConfig().enableFTUE)
		{
			_app.GetFTUEManager().TriggerEvent("SelectFirstTalent", null);
		}
	}

	/// <summary>
	/// Lays out the grid, then resets the scroll so shouldMoveVertically reflects the new bounds.
	/// Content is pinned to the top when it overflows vertically and centered otherwise. The second
	/// ResetPosition applies the chosen pivot.
	/// </summary>
	private void Reposition()
	{
		SkillGrid.Reposition();
		SkillScrollView.ResetPosition();

		if (SkillScrollView.shouldMoveVertically)
		{
			SkillScrollView.contentPivot = UIWidget.Pivot.Top;
		}
		else
		{
			SkillScrollView.contentPivot = UIWidget.Pivot.Center;
		}
		
		SkillScrollView.ResetPosition();
	}

	protected override void OnExit(int direction)
    {
		base.OnExit(direction);
		
		for (int i = 0; i < _skillElements.Count; i++)
		{
			_skillElements[i].BeginDestroy();
		}

		if (_topBar != null) {
			_topBar.Remove(); 
			// Cleared so a later OnEnter does not try to remove a top bar that is already gone.
			_topBar = null;

		}
		_eventMgr.DetachListener(this, SkillTreeSelectElementEvent);
		_eventMgr.DetachListener(this, SkillTreeUpdateElementEvent);
		_eventMgr.DetachListener(this, SkillUpgradedEvent);
	}

	/// <summary>
	/// Every one of the three events carries SkillTreeSelectElementEventData and re-runs
	/// SelectSkill with its skill and section. The same path serves a selection and the refresh
	/// after an upgrade. It returns false for every event.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string evtName = evt.GetName();
		if (evtName.Equals(SkillTreeSelectElementEvent))
		{
			SkillTreeSelectElementEventData data = evt.GetData() as SkillTreeSelectElementEventData;
			SelectSkill(data.skillId, data.section);
		}
		else if (evtName.Equals(SkillTreeUpdateElementEvent))
		{
			SkillTreeSelectElementEventData data = evt.GetData() as SkillTreeSelectElementEventData;
			SelectSkill(data.skillId, data.section);
		}
		else if (evtName.Equals(SkillUpgradedEvent))
		{
			SkillTreeSelectElementEventData data = evt.GetData() as SkillTreeSelectElementEventData;
			SelectSkill(data.skillId, data.section);
		}
		return false;
	}

	/// <summary>
	/// Payload for all three events: which skill, and which part of its element (icon, level-up or
	/// legendary) is selected.
	/// </summary>
	public class SkillTreeSelectElementEventData
	{
		public string skillId;
		public SkillTreeElementHub.SkillTreeElementSectionSelected section;
	}
	
	/// <summary>
	/// Redraws the title, description and selection marks, then fills the body for the given
	/// section. Any section other than Icon shows the upgrade panel for its track, or falls back to
	/// Icon when that track is already at max.
	/// </summary>
	public void SelectSkill(string skillId, SkillTreeElementHub.SkillTreeElementSectionSelected section = SkillTreeElementHub.SkillTreeElementSectionSelected.Icon)
	{
		
		MoveModel move = _controller.GetMoveModel(_characterProtoId, skillId);

		PanelTitle.text = _controller.GetPanelTitle(_loc, _characterProtoId, skillId, section);
		PanelDesc.text = _controller.GetPanelDescription(_loc, _characterProtoId, skillId);

		for (int i = 0; i < _skillElements.Count; i++)
		{
			_skillElements[i].SetSelected(skillId, section);
		}

		// Ascended skills show the legendary widgets, and all others show the level-up widgets.
		bool isAscended = _controller.IsSkillAscended(_characterProtoId, move);
		for (int i = 0; i < LegendaryPanelItems.Count; i++)
		{
			LegendaryPanelItems[i].enabled = isAscended;
		}

		for (int i = 0; i < LevelUpPanelItems.Count; i++)
		{
			LevelUpPanelItems[i].enabled = !isAscended;
		}

		// The Icon section hides the cost panel and requirement label and shows the scrolling
		// level list instead.
		if (section == SkillTreeElementHub.SkillTreeElementSectionSelected.Icon)
		{
			ExtraSectionPanelInfo.gameObject.SetActive(false);
			RequirementLabel.gameObject.SetActive(false);
			ScrollView.gameObject.SetActive(true);
			
			StringBuilder sb = new StringBuilder();

			sb.Append(_loc.T("tf_skilltree_baseleveldesc"));
			sb.AppendLine(string.Empty);

			// The base description counts as level 1, so upgrade index i is labelled level i+2.
			// The gray tag goes before the entry whose index equals the current upgrade level and
			// stays open. For example, at current level 2 the lines for levels 2 and 3 keep their
			// color, and level 4 onward is gray.
			for (int i = 0; i < move.CommonUpgrades.Count; i++)
			{
				MoveUpgrade upgrade = move.CommonUpgrades[i];
				if (i == _controller.GetMoveCurrentUpgradeLevel(_characterProtoId, move))
				{
					sb.Append(GRAYCOLOR);
				}
				sb.Append(_loc.T("tf_skilltree_leveldesc"));
				sb.Append((i + 2).ToString());
				sb.Append(" ");
				sb.Append(_loc.T(upgrade.UpgradeDescription));
				sb.AppendLine(string.Empty);
			}

			LvlDesc.text = sb.ToString();
			ScrollView.ResetPosition();

		}
		else
		{
			ExtraSectionPanelInfo.gameObject.SetActive(true);
			ScrollView.gameObject.SetActive(false);

			// Any non-Icon section other than LegendaryButton uses the non-legendary track.
			bool isLegendary = section == SkillTreeElementHub.SkillTreeElementSectionSelected.LegendaryButton;

			// A maxed track has nothing left to buy, so the same skill is reselected in the Icon
			// section. That call cannot recurse again, because the Icon branch never calls
			// SelectSkill.
			if (_controller.IsMaxLevel(_characterProtoId, move, isLegendary))
			{
				SelectSkill(move.Id, SkillTreeElementHub.SkillTreeElementSectionSelected.Icon);
			}
			else
			{
				UpdateUpgradePanel(section, move, isLegendary);
			}

			


			
		}

	}

	/// <summary>
	/// Fills the upgrade panel for one track: the next upgrade's description, one active button
	/// wired to UpgradeSkill, either an enabled state or a list of unmet requirements, and then the
	/// material entries.
	/// </summary>
	private void UpdateUpgradePanel(SkillTreeElementHub.SkillTreeElementSectionSelected section, MoveModel skill, bool isLegendary)
	{

		int currentLvl = _controller.GetMoveCurrentUpgradeLevel(_characterProtoId, skill, isLegendary);
		string skillId = skill.Id;

		// The text comes from the upgrade at the track's current level index.
		MoveUpgrade upgrade = _controller.GetMoveUpgrade(skill, currentLvl, isLegendary);
		ExtraSectionDesc.text = _loc.T(upgrade.UpgradeDescription);

		List<Currency> costs = _controller.GetUpgradeCost(_characterProtoId, skill, isLegendary);

		// Captures skillId and isLegendary, so a click upgrades the skill that was shown when the
		// panel was built.
		EventDelegate.Callback callback = () => { UpgradeSkill(skillId, isLegendary); };
		EventDelegate skillUpgradeEventDelegate = new EventDelegate(callback);

		if (isLegendary)
		{
			UpgradeButton.gameObject.SetActive(false);
			UpgradeLegendaryButton.gameObject.SetActive(true);

			// Clearing first keeps exactly one handler, however many times SelectSkill rebuilds
			// the panel. The same holds for the other button below.
			UpgradeLegendaryButton.onClick.Clear();
			UpgradeLegendaryButton.onClick.Add(skillUpgradeEventDelegate);
		}
		else
		{
			UpgradeLegendaryButton.gameObject.SetActive(false);
			UpgradeButton.gameObject.SetActive(true);

			UpgradeButton.button.onClick.Clear();
			UpgradeButton.button.onClick.Add(skillUpgradeEventDelegate);

			// When we are just upgrading something, it wouldn't be updated to full amount at times
			UpgradeButton.Awake();

			// preOnClick stores the return data for this skill and section before the currency
			// button handles the click.
			UpgradeButton.UpdateCurrency(costs, _loc.T("tf_upgrade"), string.Empty, string.Empty,
				-1, false, null, preOnClick: () => { UpdateLastUIToComeBack(skillId, section); });
		}

		// When the upgrade can't be performed, both buttons are disabled, and each unmet
		// requirement below adds its own line.
		if (!_controller.CanPerformMoveUpgrade(_characterProtoId, skill, isLegendary))
		{
			UpgradeButton.SetEnableState(false, true);
			UpgradeLegendaryButton.isClickEnabled = false;
			UpgradeLegendaryButton.GetComponent<UISprite>().Desaturated = true;

			int rankRequired = _controller.GetCharacterRankRequired(_characterProtoId, skillId, isLegendary);
			int heroLevelRequired = _controller.GetCharacterLevelRequired(_characterProtoId, skillId, isLegendary);
			int gearRequired = _controller.GetGearLevelRequired(_characterProtoId, skillId, isLegendary);
			bool isLocked = _controller.IsMoveLocked(_characterProtoId, skillId);

			StringBuilder sb = new StringBuilder();

			// A value of -1 means no requirement. A line is added only when the current value is
			// below the required one. For example, required rank 3 with current rank 2 adds a
			// line, while current rank 3 adds none. Level and gear follow the same rule.
			if (rankRequired != -1 && _rankController.GetCurrentRank(_characterProtoId, _app.GetProfile()) < rankRequired) 
			{
				sb.AppendLine(_loc.T("tf_skilltree_characterrank_require", new string[] { "level", rankRequired.ToString() })); 
			}

			if (heroLevelRequired != -1 && _heroLevelController.GetCurrentCharacterLevel(_characterProtoId) < heroLevelRequired) 
			{
				sb.AppendLine(_loc.T("tf_skilltree_characterlevel_require", new string[] { "level", heroLevelRequired.ToString() })); 
			}

			if (gearRequired != -1 && _gearController.GetCurrentGearLevel(_characterProtoId, _app.GetProfile()) < gearRequired)
			{
				sb.AppendLine(_loc.T("tf_skilltree_gearlevel_require", new string[] { "level", gearRequired.ToString() }));
			}

			// A locked move also gets the controller's own text naming the rank that unlocks it.
			if (isLocked)
			{
				sb.AppendLine(_controller.GetRankRequiredOnMove(_loc, _characterProtoId, skillId));
			}

			RequirementLabel.text = sb.ToString();
			RequirementLabel.gameObject.SetActive(true);
		}
		else
		{
			UpgradeButton.SetEnableState(true, true);
			RequirementLabel.gameObject.SetActive(false);
			UpgradeLegendaryButton.isClickEnabled = true;
			UpgradeLegendaryButton.GetComponent<UISprite>().Desaturated = false;
		}


		// The material grid is rebuilt on every panel update, whether or not the upgrade is
		// possible.
		UpdateMaterialsRequired(section, skill, isLegendary);
			
		
	}

	private void UpdateMaterialsRequired(SkillTreeElementHub.SkillTreeElementSectionSelected section, MoveModel skill, bool isLegendary)
	{
		List<HeroGearController.GearMaterial> mats = _controller.GetMaterialRecipe(_characterProtoId, skill, isLegendary);
		// Old entries are removed first, so switching skill or track does not stack up entries.
		FrameworkHelpers.ClearChildrenUnderRootObject(ExtraCostGrid.transform);

		for (int i = 0; i < mats.Count; i++)
		{
			GameObject clone = GameObject.Instantiate(ExtraCostMaterialTemplate);
			clone.SetActive(true);

			clone.transform.parent = ExtraCostGrid.transform;
			clone.transform.localPosition = Vector3.zero;
			clone.transform.localScale = Vector3.one;

			CreateMaterial(_app, clone, mats[i], _characterProtoId, skill.Id, section);
		}

		// Ascension points get one extra entry after the materials, but only when the upgrade
		// needs a positive amount.
		int ascentionPoint = _controller.GetAscentionPointNeeded(_characterProtoId, skill.Id, isLegendary);
		if (ascentionPoint > 0)
		{
			GameObject clone = GameObject.Instantiate(ExtraCostMaterialTemplate);
			clone.SetActive(true);

			clone.transform.parent = ExtraCostGrid.transform;
			clone.transform.localPosition = Vector3.zero;
			clone.transform.localScale = Vector3.one;

			UISprite ownerIconSprite = clone.transform.FindChild("Icon").GetComponent<UISprite>();

			CharacterInstance character = _controller.GetCharacterInstance(_characterProtoId);
			int ownedAP = character.AscendedTalentPoints;

			Helpers.CreateAscensionPointItemUIElement(_app, ownerIconSprite, character.GetPrototype(),
				ascentionPoint, Helpers.ElementFragmentSize._95, false, null, ItemRewardIconHub.DecoratorDisplayMask.ALL);

			UILabel countLbl = clone.transform.FindChild("MatCount").GetComponent<UILabel>();

			// The background sprite is cleared here. Unlike material entries, no find sprite is
			// set when the player is short.
			clone.GetComponent<UISprite>().spriteName = string.Empty;

			// The count reads owned/needed. Having 3 of 5 gives "[FF0000]3[-]/5", with the owned
			// part in red NGUI tags, and having 5 of 5 gives "5/5".
			if (countLbl != null)
			{
				if (ownedAP >= ascentionPoint)
				{
					countLbl.text = string.Format("{0}/{1}", ownedAP, ascentionPoint);
				}
				else
				{
					countLbl.text = string.Format("{0}{1}{2}/{3}", "[FF0000]", ownedAP, "[-]", ascentionPoint);
				}

			}
		}

		ExtraCostGrid.Reposition();
	}

	/// <summary>
	/// Writes the same keys OnEnter reads, so returning to this screen reopens the same character,
	/// skill and section.
	/// </summary>
	private void UpdateLastUIToComeBack(string skillId, SkillTreeElementHub.SkillTreeElementSectionSelected section)
	{
		Json.Builder json = new Json.Builder();
		json["uikey"] = UIKey;
		json["uirollback"] = "safe";
		json["uitransition"] = UITransitionManager.Transition.None.ToString();
		json["uilayer"] = UILayerEnums.DefaultScreenLayer.ToString();
		json["characterID"] = _characterId;
		json["skillID"] = skillId;
		json["SkillTreeElementSectionSelected"] = section.ToString();

		RalveRen.Instance.GetUIManager().SetNewDataForLastUI(UIKey, json);
	}

	/// <summary>
	/// Builds one material entry: an icon that opens FindFrameHub for the material, plus an
	/// owned/needed count.
	/// </summary>
	private void CreateMaterial(RalveRen app, GameObject owner, HeroGearController.GearMaterial gearMat, string characterProtoId, string skillId, SkillTreeElementHub.SkillTreeElementSectionSelected section)
	{
		MaterialPrototype mat = app.GetProtoDB().GetPrototype<MaterialPrototype>(gearMat.GetMaterialProtoId());
		
		if (owner != null)
		{

			UISprite ownerIconSprite = owner.transform.FindChild("Icon").GetComponent<UISprite>();

			ItemRewardIconHub reward = Helpers.CreateMaterialItemUIElement(app, ownerIconSprite, mat, 0, gearMat.GetRank(characterProtoId), Helpers.ElementFragmentSize._95, false, null, ItemRewardIconHub.DecoratorDisplayMask.ALL);
			// AddMissingComponent reuses an existing button, and Clear keeps a single click
			// handler on it.
			UIButton button = NGUITools.AddMissingComponent<UIButton>(reward.gameObject);
			button.onClick.Clear();
			button.onClick.Add(new EventDelegate(delegate()
			{

				// The return data is saved before FindFrameHub opens, so coming back restores this
				// panel.
				UpdateLastUIToComeBack(skillId, section);

				FindFrameHub.Show(new FindFrameHubParam() 
				{ 
					findType = "Material",
					findId = gearMat.GetMaterialProtoId(),
					findRank = gearMat.GetRank(characterProtoId),
					findAmount = gearMat.GetNeededCount()
				});

			}));
		}
			
		UILabel countLbl = owner.transform.FindChild("MatCount").GetComponent<UILabel>();
		if (countLbl != null)
		{
			// With enough owned, the count is plain and the background is cleared. When short, the
			// owned number turns red and the entry gets the find sprite.
			if (gearMat.GetOwnedCount(characterProtoId) >= gearMat.GetNeededCount())
			{
				countLbl.text = string.Format("{0}/{1}", gearMat.GetOwnedCount(characterProtoId), gearMat.GetNeededCount());
				owner.GetComponent<UISprite>().spriteName = string.Empty;
			}
			else
			{
				countLbl.text = string.Format("{0}{1}{2}/{3}", "[FF0000]", gearMat.GetOwnedCount(characterProtoId), "[-]", gearMat.GetNeededCount());

				owner.GetComponent<UISprite>().spriteName = "icon_find_heroprofile_001";
			}
		}
	}
	

	/// <summary>
	/// Sends the upgrade request for the next level of the chosen track. The success callback
	/// refreshes the panel through SkillUpgradedEvent and reports the upgrade to tracking. Failure
	/// goes to FailUpgrade.
	/// </summary>
	public void UpgradeSkill(string skillId, bool isLegendary)
	{
		// The section matches the button that was clicked, so the refresh reopens the same track.
		SkillTreeSelectElementEventData data = new SkillTreeSelectElementEventData()
		{
			skillId = skillId, 
			section = isLegendary == true ? SkillTreeElementHub.SkillTreeElementSectionSelected.LegendaryButton : SkillTreeElementHub.SkillTreeElementSectionSelected.LevelupButton
		};

		// On success, SkillUpgradedEvent makes HandleEvent reselect this skill and section. That
		// updates counts and buttons, or switches to Icon if the track is now at max.
		_app.GetProfile().PerformCharacterMoveUpgrade(_characterId, skillId, _controller.GetNextSkillLevel(_characterProtoId, skillId, isLegendary), isLegendary, delegate(Json.Value json)
		{
			
			if (_eventMgr != null)
			{
				_eventMgr.TriggerEvent(new ObjectEvent(SkillUpgradedEvent, data));
			}

			DebugUtils.Assert(_app!=null, "SkillTreeHub: _app is null, probably callback came while we are closing the app.");
			DebugUtils.Assert(_controller!=null, "SkillTreeHub: _controller is null, probably received the callback after we close the UI.");
			DebugUtils.Assert(!string.IsNullOrEmpty(_characterId), "SkillTreeHub: _characterId is null or empty");
			CharacterInstance charInstance = _app.GetProfile().CharacterManager.GetCharacterById(_characterId);
			MoveData moveData = _app.GetProgressionDataManager().MoveData;
			// The cost sent to tracking is read from the upgrade details at the level that is
			// current once the upgrade is done. Each amount is converted to long.
			MoveUpgrade upgradeDetails = moveData.GetMoveUpgradeDetails(skillId, _controller.GetCurrentSkillLevel(_characterProtoId, skillId, isLegendary), isLegendary);
			List<Currency> cost = new List<Currency>();
			for (int costIndex = 0; costIndex < upgradeDetails.CurrencyCosts.Count; ++costIndex)
			{
				MoveUpgradeCost costEntry = upgradeDetails.CurrencyCosts[costIndex];
				Currency currency = new Currency(costEntry.Id, (long)costEntry.Amount);
				cost.Add(currency);
			}
			_app.GetTrackingManager().SkillLevelUp(charInstance, skillId, isLegendary, cost);

		},
		FailUpgrade);
	}

	/// <summary>
	/// Logs the error message and queues a generic failure popup. The panel is left as it was.
	/// </summary>
	private void FailUpgrade(string errorMsg)
	{
		LoggingManager.LogWarning(errorMsg);
		Helpers.QueueBasicPopup(_loc.T("tf_skilltree_upgradefail_title"), _loc.T("tf_skilltree_upgradefail_desc"), _loc.T("tf_continue"), null, true, 20, false);
	}

	public override void OnBackClicked()
	{
		// Goes back one screen, with a fade through black.
		_app.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack);
	}

	
}
