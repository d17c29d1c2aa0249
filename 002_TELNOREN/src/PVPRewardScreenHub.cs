/*
 * Rewards screen shown after a PvP battle, entered with a RewardsFlowData that holds the rewards
 * and the battle results. OnEnter sorts the rewards, creates an icon for each one except victory
 * points, lays out the reward grid and resets its scroll position. It then fills the title, arena
 * name, stars, top bar and player-versus-enemy panel before making the screen visible with or
 * without animation. OnExit sets noAnimation on the shared data and runs its onClose callback. The
 * back and home buttons hide the screen and switch to the PvP hub or the watchtower.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class PVPRewardScreenHub : RewardsV2UIController 
{
	public static readonly string UIKey = "rewards.ui.pvp";

	public RewardsPvPAnimationController animationController;
	/// <summary>
	/// Set in OnEnter and read by OnExit, OnBack and the setup helpers, so those need OnEnter to
	/// have run first.
	/// </summary>
	private RewardsV2UIController.RewardsFlowData _data;
	public UIGrid currencyGrid;
	public UILabel titleLabel;
	public UILabel locationLabel;
	public UIWidget starContainer;
	public UIWidget[] Stars;
	public UITopBarHub topBar;
	public UIButton homeButton;
	public UIPanel container;
	public UIGrid CardPositionGrid;

	public UIScrollView RewardScrollList;

	public NativeShareController nativeShareController;

	private RalveRen _app;
	private LocalizationManager _loc;

	private List<UIWidget> cards = new List<UIWidget>();

	/// <summary>
	/// Serializable so that each side's widgets can be assigned on the component.
	/// </summary>
	[Serializable]
	public class VsCharacterInfo
	{
		public UIWidget CharacterPortrait;
		public UILabel CharacterName;
		public UILabel CharacterLevel;
		public UILabel CharacterVpCount;
	}

	public VsCharacterInfo Player;
	public VsCharacterInfo Enemy;

	public UILabel newLeagueText;

	protected override void OnEnter(int direction, object param) 
	{
		// Any param that is not a RewardsFlowData leaves _data null.
		_data = param as RewardsV2UIController.RewardsFlowData;
		animationController.SetData(_data);

		_app = RalveRen.Instance;
		_loc = _app.GetLocalizationManager();

		// When the screen has an IUIStates component, that component drives visibility; without
		// one, each currency animation in the grid is shown directly at the end of OnEnter.
		IUIStates states = GetComponent<IUIStates>();

		if (currencyGrid != null)
			currencyGrid.Reposition();
		RewardScrollList.ResetPosition();

		int cardsShown =0;
		//Sort the rewards 
		_data.rewards.Sort(Reward.Compare);
		
		
		for(int i=0; i< _data.rewards.Count; i++)
		{
			Reward r = _data.rewards[i];
			
			if(r.Type != "Currency" && r.Type != "XP")
			{
				++cardsShown;
			}
			// VP is communicated elsewhere on this screen.
			if( r.ID == Currency.VictoryPointsProto )
			{
				continue;
			}
			else
			{
				// Creates an icon under currencyGrid or CardPositionGrid. When it returns null,
				// nothing is added to cards and no animation is configured.
				ItemRewardIconHub item = Helpers.CreateItemUIElementForReward(_app, r, currencyGrid, CardPositionGrid, Helpers.ElementFragmentSize._95, false);
				
				if(item != null)
				{
					// Adds a CurrencyAnimationController bound to the item's count label when the
					// item lacks one, so every created item can be animated.
					if( item.GetComponent<CurrencyAnimationController>() == null )
					{
						CurrencyAnimationController anim = item.gameObject.AddComponent<CurrencyAnimationController>();
						anim.Text = item.GetItemCountLabel();
					}
					
					cards.Add(item.GetComponentInChildren<UISprite>());
				}
				
				CurrencyAnimationController config = item != null ? item.GetComponent<CurrencyAnimationController>() : null;
				// Turns visible animation back on only when IUIStates will be the one making the
				// screen visible.
				if( config != null && states != null )
					config.NoVisibleAnimation = false;
			}
		}		

		// The scroll view is reset, the grid is laid out, and when the content scrolls
		// horizontally both pivots switch to Left so items start at the left edge. The grid is
		// then laid out again with the new pivot, and the scroll view is reset to the start.
		RewardScrollList.ResetPosition();
		if (currencyGrid != null)
		{
			currencyGrid.Reposition();
			if (RewardScrollList.shouldMoveHorizontally == true)
			{
				currencyGrid.pivot = UIWidget.Pivot.Left;
				RewardScrollList.contentPivot = UIWidget.Pivot.Left;
			}
			currencyGrid.Reposition();
		}
		RewardScrollList.ResetPosition();
		
		if(nativeShareController != null)
		{
			nativeShareController.SetName("PvP Rewards Screen");
		}

		SetupFromBattle();
		SetupVsSection();
		
		// Passing noAnimation lets a screen re-entered with the same data (noAnimation is set in
		// OnExit) appear without replaying its animations.
		if (states != null)
		{
			states.SetVisible(true,null,_data.noAnimation);
		}
		else if( currencyGrid != null )
		{
			CurrencyAnimationController[] configs = currencyGrid.GetComponentsInChildren<CurrencyAnimationController>();
			foreach( CurrencyAnimationController config in configs )
			{
				config.NoVisibleAnimation = false;
				config.SetVisible(true,null,_data.noAnimation);				
			}
		}	
	}

	/// <summary>
	/// The attacker fills the Player side and the defender the Enemy side. Levels use the standard
	/// number format in the current culture, and the leader portraits have their power label
	/// hidden. The new-league text shows only when NewLeagueName is not empty.
	/// </summary>
	private void SetupVsSection()
	{
		Player.CharacterName.text = _data.battleResults.AttackerName;
		Player.CharacterLevel.text = _loc.T("tf_herolevel_levelbar", "value", _data.battleResults.AttackerLevel.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		GameObject roster = Helpers.AddCharacterUItoComponent(null, _app.GetProtoDB(), Player.CharacterPortrait, _data.battleResults.AttackerLeaderProtoId, _data.battleResults.AttackerLeaderRank, false);
		
		if( roster != null )
		{
			//We don't want to show they're power in this case
			HeroPickerItemController hpItem = roster.GetComponent<HeroPickerItemController>();
			hpItem.pwrLabel.gameObject.SetActive(false);
		}
	
		Enemy.CharacterName.text = _data.battleResults.DefenderName;
		Enemy.CharacterLevel.text = _loc.T("tf_herolevel_levelbar", "value", _data.battleResults.DefenderLevel.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		roster = Helpers.AddCharacterUItoComponent(null, _app.GetProtoDB(), Enemy.CharacterPortrait, _data.battleResults.DefenderLeaderProtoId, _data.battleResults.DefenderLeaderRank, false);
		
		if( roster != null )
		{
			//We don't want to show they're power in this case
			HeroPickerItemController hpItem = roster.GetComponent<HeroPickerItemController>();
			hpItem.pwrLabel.gameObject.SetActive(false);
		}
	
		RewardsPvPAnimationController.SetScaledVictoryPointsLabel(Player.CharacterVpCount, _data.battleResults, true, 0f);
		RewardsPvPAnimationController.SetScaledVictoryPointsLabel(Enemy.CharacterVpCount, _data.battleResults, false, 0f);

		newLeagueText.text = _loc.T("tf_pvp_enternewleague", "league", _data.battleResults.NewLeagueName);
		newLeagueText.gameObject.SetActive(!string.IsNullOrEmpty(_data.battleResults.NewLeagueName));
	}

	/// <summary>
	/// Instantiates a currency container under currencyGrid showing the reward amount. The currency
	/// prototype is applied only when one is found for the reward ID. Does nothing without a grid.
	/// </summary>
	private void ShowCurrency(CharacterAttributeIndex index, ProtoDBManager protoDB, Reward r, GameObject currencyContainerRes)
	{
		if( currencyGrid == null ) return;
		
		CurrencyContainerController currency =
			FrameworkUIHelpers.InstantiateUIPrefab<CurrencyContainerController>(currencyContainerRes, currencyGrid);
		currency.SetAmount(r.Amount, true);
		
		CurrencyPrototype proto = CurrencyPrototype.GetCurrency(index, protoDB, r.ID);
		if (proto != null)
		{
			currency.SetCurrencyProto(proto);
		}
	}

	/// <summary>
	/// Enters the top bar with the given currencies, then disables every collider under it so the
	/// bar only displays values.
	/// </summary>
	private void SetupTopBar(List<string> topBarCurrencies)
	{
		if(topBar != null)
		{
			UITopBarHub.UITopBarParams uhubParam = new UITopBarHub.UITopBarParams();
			uhubParam.currencies = topBarCurrencies;
			topBar.InvokeOnEnter(0, uhubParam);
			foreach (BoxCollider caught in topBar.GetComponentsInChildren<BoxCollider>())
			{
				caught.enabled = false;
			}
		}
	}

	private void SetupFromBattle()
	{
		RalveRen _app = RalveRen.Instance;
		
		List<String> topBarCurrencies = new List<string>();
		topBarCurrencies.Add(Currency.PvP);

		ScriptedBattlePrototype scriptedBattleProto = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_data.battleResults.ScriptedBattleID);
		bool isPvP = _data.battleResults.IsPVP;
	
		// A conquered battle flags the rate-me prompt for PvP victories, passing the battle's
		// prototype ID.
		if (_data.battleResults.Conquered)
		{
			string battleProtoID = scriptedBattleProto.ProtoID;
			RateMeUIHub.flagForShow("showRateMePvPVictory", "pvpVictory", battleProtoID);
		}

		//This should always be on for this screen
		homeButton.gameObject.SetActive(true);

		LocalizationManager locmgr = _app.GetLocalizationManager();
		
		// set the results title
		if (titleLabel != null)
			titleLabel.text = locmgr.T(_data.battleResults.Conquered ? "tf_victory" : "tf_defeat");
		if (locationLabel != null)
		{
			ArenaPrototype arenaProto = _app.GetProtoDB().GetPrototype<ArenaPrototype>(scriptedBattleProto.Arena);
			locationLabel.text = ArenaPrototype.GetFullArenaName(_app.GetLocalizationManager(), arenaProto);
		}

		if (starContainer != null)
		{
			// Stars appear only for results that are not PvP. Star i is active when i <
			// CombatRating, so a rating of 2 shows Stars[0] and Stars[1] only.
			starContainer.gameObject.SetActive(!isPvP);
			if (!isPvP && Stars != null)
			{
				for (int i = 0; i < Stars.Length; i++)
				{
					Stars[i].gameObject.SetActive(i < _data.battleResults.CombatRating);
				}
			}
		}

		SetupTopBar(topBarCurrencies);
	}

	protected override void OnExit(int direction) 
	{
		if( _data != null )
		{			
			// Set before onClose runs, so any later entry with the same data skips the reward
			// animations.
			_data.noAnimation = true;
			
			if( _data.onClose != null )
				_data.onClose();
		}
		
		base.OnExit(direction);
	}
	
	public override void OnBack()
	{
		Hide();
		
		Json.Builder hubParam = new Json.Builder();
		
		// A revenge battle returns to the Logs tab and any other battle to the Matches tab; the
		// tab name goes to the watchtower state as a JSON string.
		if (_app.GetPvpUIController().IsRevengeBattle(_data.battleResults.BattleID) == true)
		{
			hubParam["tabType"] = PvpHub.PvpTabType.Logs.ToString();
		}
		else
		{
			hubParam["tabType"] = PvpHub.PvpTabType.Matches.ToString();
		}
		
		RalveRen.Instance.SwitchToState(WatchtowerState.StateKey,
			new WatchtowerStateParams() {
				startingRoomUI=PvpHub.UIKey,
				startingRoomUIParam=hubParam
			});
	}
	
	public override void OnGoHome()
	{
		Hide();
		WatchtowerState.ReturnToWatchtowerUI();
	}
}
