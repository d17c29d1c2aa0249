/*
 * Shows the survival mode results screen. When entered with the rewards flow data, it sorts the
 * rewards and lays out one icon per reward in a scrollable grid. It then sets the victory or
 * defeat title and the arena name from the battle results, and fills the threat section from the
 * survival managers. The flow data stays in a field for the later setup steps and for leaving,
 * when its close callback runs. The back and home buttons both hide the screen and return to the
 * watchtower; back also opens the survival map.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

public class SurvivalModeRewardScreenHub : RewardsV2UIController
{
	public static readonly string UIKey = "rewards.ui.survival";
	public RewardsSurvivalModeAnimationController animationController;

	public UIGrid currencyGrid;
	public UILabel titleLabel;
	public UILabel locationLabel;

	public UILabel threatLevelLabel;
	public UILabel threatsClearedSubtitleLabel;
	public UILabel threatsClearedNumLabel;
	public UILabel threatsClearedPercentageLabel;
	public UIProgressBar threatsClearedProgressBar;

	public UITopBarHub topBar;

	public UIButton homeButton;

	public UIPanel container;

	/// <summary>
	/// Flow data received in OnEnter; every setup step reads it, and OnExit marks it to skip
	/// animation and runs its close callback.
	/// </summary>
	RewardsV2UIController.RewardsFlowData _data;

	public UIGrid CardPositionGrid;

	public UIScrollView RewardScrollList;

	/// <summary>
	/// Sprites of the reward icons built in OnEnter, one for each reward that produced an icon;
	/// entries are appended on every entry.
	/// </summary>
	private List<UIWidget> cards = new List<UIWidget>();

	public NativeShareController nativeShareController;

	private RalveRen _app;

	private LocalizationManager _loc;


	/// <summary>
	/// Groups the portrait and labels for one character; it is serializable so its fields can be
	/// assigned together on a component.
	/// </summary>
	[Serializable]
	public class VsCharacterInfo
	{
		public UIWidget CharacterPortrait;

		public UILabel CharacterName;

		public UILabel CharacterLevel;

		public UILabel CharacterVpCount;
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Expects param to be a RewardsFlowData, since _data is used afterwards without a null check.
	/// Reward icons are built first, then the battle, threat and lost-character sections, and the
	/// screen is made visible last.
	/// </summary>
	protected override void OnEnter( int direction, object param )
	{
		_data = param as RewardsV2UIController.RewardsFlowData;
		animationController.SetData( _data );

		_app = RalveRen.Instance;
		_loc = _app.GetLocalizationManager();

		var uiStates = GetComponent<IUIStates>();

		if( currencyGrid != null ) currencyGrid.Reposition();
		RewardScrollList.ResetPosition();

		// Sorting in place with Reward.Compare sets the order in which icons are added to the
		// grid.
		_data.rewards.Sort( Reward.Compare );

		for( int i = 0; i < _data.rewards.Count; ++i ) {
			var reward = _data.rewards[ i ];
			ItemRewardIconHub iconH = Helpers.CreateItemUIElementForReward( _app, reward, currencyGrid, CardPositionGrid, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL );
			if( iconH != null ) {
				// An icon without a currency animation gets one bound to its count label, so every
				// created icon ends up with a controller.
				if( iconH.GetComponent<CurrencyAnimationController>() == null ) {
					var controller = iconH.gameObject.AddComponent<CurrencyAnimationController>();
					controller.Text = iconH.GetItemCountLabel();
				}
				cards.Add( iconH.GetComponentInChildren<UISprite>() );
			}

			var control = iconH != null ? iconH.GetComponent<CurrencyAnimationController>() : null;
			// Visible animation is switched on here only when the screen has an IUIStates
			// component; otherwise the fallback at the end switches it on.
			if( control != null && uiStates != null ) {
				control.NoVisibleAnimation = false;
			}
		}

		RewardScrollList.ResetPosition();

		if( currencyGrid != null ) {
			currencyGrid.Reposition();
			// A horizontally scrolling list pins the grid and the scroll content to the left. The
			// grid is then laid out again so the new pivot takes effect before the scroll position
			// is reset.
			if( RewardScrollList.shouldMoveHorizontally ) {
				currencyGrid.pivot = UIWidget.Pivot.Left;
				RewardScrollList.contentPivot = UIWidget.Pivot.Left;
			}
			currencyGrid.Reposition();
		}
		RewardScrollList.ResetPosition();

		if( nativeShareController != null )
			nativeShareController.SetName( "Survival Mode Rewards Screen" );

		SetupFromBattle();
		SetupInfoSection();
		SetupLostCharacters();

		// With IUIStates the whole screen is shown at once; without it, each currency animation in
		// the grid is shown directly. Both paths honour noAnimation.
		if( uiStates != null ) {
			uiStates.SetVisible( true, null, _data.noAnimation );
		} else if( currencyGrid != null ) {
			var acs = currencyGrid.GetComponentsInChildren<CurrencyAnimationController>();
			foreach( var ac in acs ) {
				ac.NoVisibleAnimation = false;
				ac.SetVisible( true, null, _data.noAnimation );
			}
		}
	}

	private void SetupLostCharacters()
	{
		foreach( string atkrID in _data.battleResults.AttackerCharacterStatus.Keys ) {
			if( _data.battleResults.AttackerCharacterStatus[ atkrID ].IsDead ) {
			}
		}
	}

	/// <summary>
	/// Opens the top bar with the given currencies, then turns off every BoxCollider under it so
	/// its controls take no input on this screen.
	/// </summary>
	private void SetupTopBar( List<string> topBarCurrencies )
	{
		if( topBar != null ) {
			var param = new UITopBarHub.UITopBarParams();
			param.currencies = topBarCurrencies;

			topBar.InvokeOnEnter( 0, param );

			var colliders = topBar.GetComponentsInChildren<BoxCollider>();
			foreach( var collider in colliders )
				collider.enabled = false;
		}
	}

	private void SetupFromBattle()
	{
		// The scripted battle prototype is looked up only to reach its arena for the location
		// label.
		var sbPrototype = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>( _data.battleResults.ScriptedBattleID );

		homeButton.gameObject.SetActive( true );

		if( titleLabel != null ) {
			titleLabel.text = _loc.T( _data.battleResults.Conquered ? "tf_victory" : "tf_defeat" );
		}

		if( locationLabel != null ) {
			var arenaPrototype = _app.GetProtoDB().GetPrototype<ArenaPrototype>( sbPrototype.Arena );
			locationLabel.text = ArenaPrototype.GetFullArenaName( _app.GetLocalizationManager(), arenaPrototype );
		}

		// The top bar is opened with an empty currency list.
		var tags = new List<string>();
		SetupTopBar( tags );
	}

	public void SetupInfoSection()
	{
		var sm = _app.GetSurvivalModeManager();
		// Without a survival mode manager, the threat labels keep whatever text they already had.
		if( sm == null ) {
			return;
		}
		int nodesCleared = sm.NumNodesCleared;
		var srm = _app.GetSurvivalRewardsManager();
		int specialsCleared = 0;
		// Survival tiers are numbered from 1, so cleared node i maps to tier i + 1. For example, 5
		// nodes cleared with tiers 2 and 4 special gives specialsCleared 2.
		for( int i = 0; i < sm.NumNodesCleared; ++i ) {
			if( srm.IsTierSpecial( i + 1 ) )
				specialsCleared++;
		}

		threatsClearedNumLabel.text = nodesCleared.ToString();
		if( nodesCleared == 1 )
			threatsClearedSubtitleLabel.text = _loc.T( "tf_survival_mode_rewards_threats_cleared_singular" );
		else
			threatsClearedSubtitleLabel.text = _loc.T( "tf_survival_mode_rewards_threats_cleared_plural" );

		// Clearing every node overrides the difficulty. Otherwise 0 special tiers reads easy, 1
		// reads medium, and 2 or more read hard, so the example above shows hard unless 5 is the
		// total.
		if( nodesCleared == sm.TotalNodes ) {
			threatLevelLabel.text = _loc.T( "tf_survival_mode_threat_level_cleared" );
		} else {
			if( specialsCleared < 1 ) {
				threatLevelLabel.text = _loc.T( "tf_survival_mode_threat_level_easy" );
			} else if( specialsCleared < 2 ) {
				threatLevelLabel.text = _loc.T( "tf_survival_mode_threat_level_med" );
			} else {
				threatLevelLabel.text = _loc.T( "tf_survival_mode_threat_level_hard" );
			}
		}
	}


	protected override void OnExit( int direction )
	{
		if( _data != null ) {
			// Set before the callback so that any later OnEnter with this same data shows the
			// screen without animation.
			_data.noAnimation = true;
			if( _data.onClose != null ) {
				_data.onClose();
			}
		}

		base.OnExit( direction );
	}

	public override void OnBack()
	{
		Hide();

		// The flag is true for a 4:3 ratio, which selects the 4:3 variant of the survival map UI
		// key.
		bool widescreen = AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3;
		string uiKey = SurvivalModeMapUIController.UIKey;
		if( widescreen )
			uiKey = SurvivalModeMapUIController.UIKey_4_3;
		// Back leads to the watchtower with the survival map opened in the survival mode room,
		// whereas OnGoHome only returns to the watchtower UI.
		RalveRen.Instance.SwitchToState( WatchtowerState.StateKey, new WatchtowerStateParams {
			startingRoomUI = uiKey,
			startingRoomUIParam = new RoomUIController.RoomUIParam {
				roomName = SurvivalModeWatchtowerRoom.RoomName,
				roomParam = new SurvivalModeWatchtowerRoomParams(),
			},
		} );
	}

	public override void OnGoHome()
	{
		Hide();
		WatchtowerState.ReturnToWatchtowerUI();
	}
}
