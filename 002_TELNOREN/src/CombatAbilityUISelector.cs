/*
 * Drives the battle ability bar: it builds one frame per ability, turns taps and holds into
 * selection requests and info popups, and slides the panel on and off screen. OnEnter must run
 * first, because it fetches the app services, measures the frame border and subscribes to battle
 * events, and OnExit unsubscribes from them. Showing the selector raises OpenAbilitySelectUIEvent,
 * and HandleEvent answers it by calling Setup and then showing the panel. A tap calls
 * OnSelectAbility, which raises ShouldSelectTargetEvent. This class also listens for that event
 * and uses it to highlight the chosen frame through SetActiveAbility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatAbilityUISelector : UIElement, IEventListener {
	/// <summary>
	/// One entry per ability given to Setup. It holds the move, its current and maximum cooldown,
	/// and whether it may be chosen. Setup treats an entry as ready for auto-selection when its
	/// cooldown is 0 and it is enabled.
	/// </summary>
	public class AbilityElementData
	{
		public MoveInstance move;
		public int cooldown;
		public int maxCooldown;
		public bool enabled;

		public AbilityElementData( MoveInstance moveInstance, int cool, int maxCool, bool on )
		{
			move = moveInstance;
			cooldown = cool;
			maxCooldown = maxCool;
			enabled = on;
		}
	}

	private static readonly string UIKey = "abilitySelector";

	public CombatAbilityUIElement abilityFramePrefab;

	public CharacterStatusEffectHub StatusEffect;

	// The hosting frame with background graphics.
	public UIWidget abilityHostFrame;
	public UIWidget abilityPanel;

	public UILabel enemyName;
	public UILabel enemySubname;

	public UISprite popupBackground;
	public UILabel popupLabel;
	public UILabel popupTitle;
	public UILabel popupCooldown;

	public UIGrid grid;

	/// <summary>
	/// The part of the host frame's width not taken by ability frames. OnEnter measures it against
	/// three frame widths, and Setup adds it back when it resizes the host.
	/// </summary>
	private int _frameBorder;

	private Vector3 _abilityOnscreenPosition;
	private Vector3 _abilityOffscreenPosition;

	private List<CombatAbilityUIElement> _abilityElements = new List<CombatAbilityUIElement>();

	private RalveRen _app;
	private LocalizationManager _loc;

	/// <summary>
	/// Holds every ability from the last Setup. _frameAbilitiesData holds only the abilities that
	/// got a frame, in the same order as _abilityElements, so index i in one list matches index i
	/// in the other.
	/// </summary>
	private List<AbilityElementData> _abilitiesData;
	private List<AbilityElementData> _frameAbilitiesData = new List<AbilityElementData>();

	/// <summary>
	/// Starts true, so the call with false in Start gets past the change guard and moves the panel
	/// offscreen.
	/// </summary>
	private bool _abilityShouldBeVisible = true;

	BattleUIController _battleController;
	HeroSkillTreeController _skillTreeController;

	string _characterProtoId;

	// UIElement
	protected override void OnEnter(int direction, object param) {
		_app = param as RalveRen;
		_loc = _app.GetLocalizationManager();
		_skillTreeController = _app.GetSkillTreeController();

		// For example, a host frame 340 wide and a prefab frame 100 wide give a border of 40.
		_frameBorder = abilityHostFrame.width - (abilityFramePrefab.gameObject.GetComponent<UIWidget>().width * 3);

		enemyName.gameObject.SetActive(false);

		EventManager eventManager = _app.GetEventManager();
		_battleController = _app.GetBattleUIController();
		eventManager.AddListener( this, BattleUIController.OpenAbilitySelectUIEvent );
		eventManager.AddListener(this, BattleManager.DidSelectAbilityAndEnemyEvent);
		eventManager.AddListener(this, BattleManager.CombatantBeginsTurnEventName);
		eventManager.AddListener(this, BattleManager.InvalidSelectionEvent);
		eventManager.AddListener(this, BattleManager.ShouldSelectTargetEvent);
		eventManager.AddListener(this, BattleManager.ValidSelectionEvent);
		eventManager.AddListener(this, BattleManager.ChangeAutoModeEvent);

		// This set-up is paired with StatusEffect.Teardown in OnExit.
		StatusEffect.Setup(eventManager, _app.GetBattleManager().BattleModel, _app.GetGlobalConfig(), _app.GetLocalizationManager(), _app.GetSkillTreeController());
	}

	void Start()
	{
		SetAbilityPanelVisibility(false);
	}

	// UIElement
	protected override void OnExit(int direction) {
		
		EventManager eventManager = _app.GetEventManager();
		eventManager.DetachListener( this, BattleUIController.OpenAbilitySelectUIEvent );
		eventManager.DetachListener( this, BattleManager.DidSelectAbilityAndEnemyEvent );
		eventManager.DetachListener(this, BattleManager.CombatantBeginsTurnEventName);
		eventManager.DetachListener( this, BattleManager.ShouldSelectTargetEvent );
		eventManager.DetachListener( this, BattleManager.ValidSelectionEvent );
		eventManager.DetachListener( this, BattleManager.InvalidSelectionEvent );
		eventManager.DetachListener( this, BattleManager.ChangeAutoModeEvent );
		_loc = null;
		StatusEffect.Teardown();
	}
	
	public static void Show( RalveRen app ) {
		app.GetUIManager().Show(UIKey, app, UIGroupStack.ShowFlag.None, 30, null, null, null, true, UISystem.TendrilFlag.NoNavigation, null);
	}

	/// <summary>
	/// Dispatches on the event name and returns false for every event.
	/// </summary>
	public bool HandleEvent( IEvent evt ) {
		if( evt.GetName() == BattleUIController.OpenAbilitySelectUIEvent ) {
			BattleUIController.AbilitySelectUIEventData data = evt.GetData() as BattleUIController.AbilitySelectUIEventData;
			Setup(data.abilities, data.combatantID);
			SetAbilityPanelVisibility(true);

		} else if( evt.GetName() == BattleManager.DidSelectAbilityAndEnemyEvent ) {
			SetAbilityPanelVisibility(false);

		} else if ( evt.GetName() == BattleManager.ValidSelectionEvent ) {
			SetAbilityPanelVisibility(false);

			_app.GetFTUEManager().TriggerEvent("TapAndHoldClosePopup", null);

		} else if ( evt.GetName() == BattleManager.InvalidSelectionEvent ) {
			// Shows the panel again after a rejected target.
			SetAbilityPanelVisibility(true);

			DebugUtils.Assert(false, "Hey! That move was against an invalid target!");
			
		} else if (evt.GetName() == BattleManager.ChangeAutoModeEvent) {
			bool changingMode = (bool) evt.GetData();
			
			if (changingMode) { SetAbilityPanelVisibility(false); }

		} else if ( evt.GetName() == BattleManager.ShouldSelectTargetEvent ) {
			// The event data is the ability id. It includes events raised by OnSelectAbility in
			// this class.
			string abilityProtoId = evt.GetData() as string;

			SetActiveAbility(abilityProtoId);
		} else if (evt.GetName().Equals(BattleManager.CombatantBeginsTurnEventName)) {
			CombatantInstance thisTurnCombatant = evt.GetData() as CombatantInstance;
			// The enemy name object is shown only when the combatant is not on the user team, but
			// both labels are updated every turn.
			enemyName.gameObject.SetActive(!thisTurnCombatant.IsUserTeam);
			enemyName.text = _loc.T(thisTurnCombatant.Name);
			enemySubname.text = _loc.T(thisTurnCombatant.SubName);
		}

		return false;
	}

	public void OnSelectAbility(string abilityProtoId) {

		// Ignores null or empty ids and the ability the battle controller already reports as
		// current. Otherwise it raises ShouldSelectTargetEvent for the first enabled entry with
		// that id.
		if ( !string.IsNullOrEmpty( abilityProtoId ) && abilityProtoId != _battleController.GetCurrentAbilityProtoId) {

			// Searches every entry of _abilitiesData, including ones that got no frame for rank.
			for( int i=0; i < _abilitiesData.Count; i++ )
			{
				if( _abilitiesData[i].move.Id == abilityProtoId && _abilitiesData[i].enabled )
				{
					_app.GetEventManager().TriggerEvent( new ObjectEvent( BattleManager.ShouldSelectTargetEvent, abilityProtoId ) );
					break;
				}
			}
		}

	}

	public void SetActiveAbility( string abilityProtoId ) {
		// Relies on both lists lining up index for index. A frame whose id matches but whose entry
		// is disabled is still shown as unselected.
		for( int i=0; i < _abilityElements.Count; i++ )
		{
			_abilityElements[i].SetSelected( _frameAbilitiesData[i].move.Id == abilityProtoId && _frameAbilitiesData[i].enabled );
		}
	}

	public void OnTapAndHoldAbility(string abilityProtoId) {
		MoveInstance move = null;
		// Looks the id up among all abilities, enabled or not, and takes the first match.
		for( int i=0; i < _abilitiesData.Count; i++ )
		{
			if( _abilitiesData[i].move.Id == abilityProtoId ) {
				move = _abilitiesData[i].move;
				break;
			}
		}
		popupBackground.gameObject.SetActive(true);
		_app.GetFTUEManager().TriggerEvent("TapAndHoldClosePopup", null);

		string title = _skillTreeController.GetPanelTitle(_app.GetLocalizationManager(), _characterProtoId, move.Id, SkillTreeElementHub.SkillTreeElementSectionSelected.Icon);
		string desc = _skillTreeController.GetPanelDescription(_app.GetLocalizationManager(), _characterProtoId, move.Id);
		// Uses the move's own Cooldown, not the remaining cooldown held in AbilityElementData.
		string cooldown = _app.GetLocalizationManager().T("tf_cooldown", new string[] { "cooldown", move.Cooldown.ToString() });
		popupTitle.text = title;
		popupLabel.text = desc;
		popupCooldown.text = cooldown;

		if( _app.GetGlobalConfig().enableFTUE )
		{
			ProfileData profile = _app.GetProfile().ProfileData;

			// This FTUE step fires only after the third skill view and before the first battle is
			// completed. TryMarkAsTempSeen has to succeed before the highlight click event is
			// queued.
			if (	 profile.HasSeen( FTUESeenFlags.ThirdViewOfSkills )
					&& !profile.HasSeen( FTUESeenFlags.FirstBattleCompleted )
					&& profile.TryMarkAsTempSeen( FTUESeenFlags.FirstViewOfSkillInfo, _app.GetTrackingManager() ) )
			{
				_app.GetEventManager().QueueEvent( new ObjectEvent( UIHighlightController.HighlightButtonClickEventName, null ) );
			}
		}
	}



	/// <summary>
	/// Rebuilds the bar from scratch. It drops the old frames and both lists, then adds a frame for
	/// each ability the combatant's rank does not lock.
	/// </summary>
	public void Setup(List<AbilityElementData> validAbilities, string combatantId)
	{
		_abilitiesData = validAbilities;

		_abilityElements.Clear();
		_frameAbilitiesData.Clear();

		FrameworkHelpers.ClearChildrenUnderRootObject( abilityHostFrame.transform, null );

		int frameWidth = abilityFramePrefab.gameObject.GetComponent<UIWidget>().width;
		CombatantInstance combatant = _battleController.GetCombatantInstance( combatantId );
		_characterProtoId = combatant.ProtoId;

		// Counts every entry in validAbilities. For example, with frames 100 wide, 4 abilities and
		// a border of 40, the host becomes 440 wide.
		abilityHostFrame.width = (frameWidth * validAbilities.Count) + _frameBorder;
			
		for( int i = 0; i < validAbilities.Count; i++)
		{
			AbilityElementData abilityData = validAbilities[i];
			MoveInstance ability = abilityData.move;
			
			bool lockedByRank = ability.IsLockedByRank(combatant.Rank);
			// A rank-locked ability gets no frame and no _frameAbilitiesData entry. Its index i is
			// still used up, so the indexes passed to frame Setup can skip numbers.
			if (lockedByRank) {
				continue;
			}

			bool firstAbility = abilityData.cooldown == 0 && abilityData.enabled;

			CombatAbilityUIElement abilityFrameInstance = FrameworkUIHelpers.InstantiateUIPrefab<CombatAbilityUIElement>( abilityFramePrefab.gameObject, abilityHostFrame, false );
			abilityFrameInstance.Setup( ability.Icon, abilityData.cooldown, abilityData.maxCooldown, i, abilityData.enabled );

			_abilityElements.Add( abilityFrameInstance );
			_frameAbilitiesData.Add( abilityData );

			HoldButtonElement holdButton = abilityFrameInstance.GetComponent<HoldButtonElement>();

			if( holdButton != null )
			{
				// These lambdas capture the ability declared inside this iteration, so each button
				// reports its own id.
				HoldButtonElement.HoldCallback held = (p) => {
					OnTapAndHoldAbility( ability.Id );
				};

				HoldButtonElement.HoldCallback tap = (p) => {
					OnSelectAbility( ability.Id );
				};

				HoldButtonElement.HoldCallback cancelled = (p) => {
					popupBackground.gameObject.SetActive(false);
				};

				// The hold time comes from the global config. A tap selects the ability, a hold
				// opens the info popup, and a cancel hides the popup.
				holdButton.RegisterHoldCallback( RalveRen.Instance.GetGlobalConfig().touchHoldTime, null
					, held, cancelled, tap );
	
			}

			// Selects a ready, enabled ability while the battle controller reports no current
			// ability.
			if( firstAbility && _battleController.GetCurrentAbilityProtoId == null )
			{
				OnSelectAbility(ability.Id);
			}
		}
		// Repositions the grid once, after every frame has been added.
		grid.Reposition();

		// On the third skill view before the first battle is completed, this highlights the first
		// frame and starts the tap-and-hold FTUE step.
		if( !_app.GetProfile().ProfileData.HasSeen( FTUESeenFlags.FirstBattleCompleted )
			&& _app.GetGlobalConfig().enableFTUE )
		{
			bool hasSeenFirstView = _app.GetProfile().ProfileData.HasSeen( FTUESeenFlags.FirstViewOfSkills );
			bool hasSeenSecondView = _app.GetProfile().ProfileData.HasSeen( FTUESeenFlags.SecondViewOfSkills );

			if( hasSeenFirstView && hasSeenSecondView
				&& _app.GetProfile().ProfileData.TryMarkAsTempSeen( FTUESeenFlags.ThirdViewOfSkills, _app.GetTrackingManager() ) )
				{
					UIHighlightControllerParams paramsFTUE = new UIHighlightControllerParams();
					paramsFTUE.eventManager = _app.GetEventManager();
					paramsFTUE.highlight = _abilityElements[ 0 ].gameObject.AddComponent<UIHighlight>();
					paramsFTUE.holdToDismiss = true;

					_app.GetUIManager().MakeHighlightCurrent( 150, UIHighlightController.UIKey, paramsFTUE );

					_app.GetFTUEManager().TriggerEvent( "TapAndHold", null );
				}
		}
	}

	public void SetAbilityPanelVisibility(bool visible) {
		// Only a real change moves the panel. Repeated calls with the same value leave the popup
		// as it is.
		if (_abilityShouldBeVisible != visible) {
			_abilityShouldBeVisible = visible;

			// The panel sits at y 37 when shown and y -120 when hidden.
			abilityPanel.gameObject.transform.localPosition = visible ? new Vector3( -5f, 37f, 0f ) : new Vector3( -5f, -120f, 0f );

			popupBackground.gameObject.SetActive(false);
		}
	}


}
