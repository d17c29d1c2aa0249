using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Json;

public class PvpHub : UIElement, IEventListener
{
	public static readonly string SelectTabEventName = "SelectTab";
	public static readonly string UpdateListMatchesName = "UpdatePVPListMatches";
	public static readonly string ShowRewardsName = "ShowPVPRewards";
	public static readonly string UIKey = "watchtower.pvp";
	
	/// <summary>
	/// Fallback tab when the entry arguments carry no tabType; it must match a PvpTabType name for
	/// SelectTab to parse it.
	/// </summary>
	private readonly string defaultTab = "Matches";
	
	private RalveRen _app;
	/// <summary>
	/// Json arguments given to OnEnter; SelectTab writes the chosen tab back into their tabType
	/// key.
	/// </summary>
	private Json.Value _args;
	
	private UITopBarHub _topBarHub;
	
	[SerializeField]
	private PvpTab[] tabs;
	
	[SerializeField]
	private UIGrid pvpElementGrid;
	
	[SerializeField]
	private GameObject matchesTemplate;

	[SerializeField]
	private GameObject logTemplate;

	[SerializeField]
	private GameObject topTemplate;

	[SerializeField]
	private GameObject rewardTemplate;
	
	[SerializeField]
	private UIScrollView scrollView;
	
	[SerializeField]
	private CurrencyButton refreshButton;

	[SerializeField]
	private UIButton collectButton;

	[SerializeField]
	private UIWidget yourRankContainer;

	[SerializeField]
	private UILabel yourRankNumber;

	[SerializeField]
	private UISprite yourRankIcon;
	
	[SerializeField]
	private UIButton storeButton;

	[SerializeField]
	private UILabel rewardTimeLeft;

	[SerializeField]
	private UILabel winStreakLabel;

	[SerializeField]
	private UILabel winStreak;

	[SerializeField]
	private UIProgressBar winStreakBar;

	[SerializeField]
	private UIWidgetContainer winStreakReward;

	[SerializeField]
	private UILabel norevenge;

	private PvpUIController _pvpController;

	private LocalizationManager _loc;
	
	/// <summary>
	/// Rows currently in the grid; ClearElements calls Teardown on each before the grid is rebuilt.
	/// </summary>
	private List<IPvpViewElement> _elements = new List<IPvpViewElement> ();
	
	/// <summary>
	/// Selected tab as a PvpTabType name, or null before the first selection; UpdateListMatches and
	/// InstantiateTop100 read it to decide what to build.
	/// </summary>
	private string _currentTab = null;
	
	/// <summary>
	/// Member names double as the tab strings in events and URLs, because tabs are sent with
	/// ToString and read back with Enum.Parse.
	/// </summary>
	public enum PvpTabType
	{
		Matches,
		Logs,
		Top,
		Rewards,
	}
	
	[Serializable]
	public class PvpTab
	{
		public PvpTabType tabType;
		public UIButton button;
		public UISprite bg;
		public UILabel label;
		public string emptyListLocKey;
	}

	/// <summary>
	/// Contract for each row template's component: Setup receives the app and one row of data, and
	/// ClearElements calls Teardown before the row object is destroyed.
	/// </summary>
	public interface IPvpViewElement
	{
		void Setup(RalveRen app, object param);
		void Teardown();
	}

	/// <summary>
	/// Rolling leaderboard cycle index seen on the last Update; -1 means none yet, so the first
	/// Update only records the index without refreshing.
	/// </summary>
	private long _previousRollingLeaderboardId = -1;

	/// <summary>
	/// Kept so SetupStreakReward can destroy the old icon before making a new one.
	/// </summary>
	private ItemRewardIconHub _winStreakRewardIcon;

	void Awake()
	{
		// Templates stay inactive so only their clones, activated after Instantiate, appear in the
		// grid.
		matchesTemplate.gameObject.SetActive(false);
		logTemplate.gameObject.SetActive(false);
		topTemplate.gameObject.SetActive(false);
		rewardTemplate.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Opens the screen through the URL handler, appending the tab as tabType, the same key OnEnter
	/// looks up in its Json arguments.
	/// </summary>
	public static void Show(PvpTabType tab)
	{
		RalveRen app = RalveRen.Instance;
		app.GetTrackingManager ().TrackUINavigationEntered ("game", "pvp");
        app.GetURLHandler ().HandleURL ("ui://show?uikey=" + UIKey + "&uirollback=safe&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack + "&uilayer=" + UILayerEnums.StorePopupLayer + "&tabType=" + tab);
	}

	public void InformationButtonClicked()
	{
        PvpInfoPopupHub.Show(_app);
	}

	void OnEnable()
	{
		// The top bar needs _app, which is only set in OnEnter, so OnEnter also calls OnEnable
		// itself; the _topBarHub check keeps repeated calls from creating a second bar.
		if (_app != null && _topBarHub == null)
		{
            UITopBarHub.UITopBarParams param = new UITopBarHub.UITopBarParams
            {
                name = _app.GetLocalizationManager().T("tf_mappvp_topbar_title"),
                includeNativeShare = true,
                currencies = new List<string>() { Currency.VictoryPoints, Currency.Tempus, Currency.PvP, Currency.Stamina }
            };
			_topBarHub = UITopBarHub.Show(param);
		}
	}

	void OnDisable()
	{
		// Pairs with OnEnable so each disable removes the bar that enable created.
		if (_topBarHub != null)
		{
			_topBarHub.Remove();
			_topBarHub = null;
		}
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		_pvpController = _app.GetPvpUIController();
		_loc = _app.GetLocalizationManager();
		FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (floatersUIController != null)
		{
			floatersUIController.HideAll();
		}
		// Listeners are registered before the tab is set up and data is requested, so events
		// raised from then on reach HandleEvent.
		_app.GetEventManager().AddListener(this, SelectTabEventName);
		_app.GetEventManager().AddListener(this, UpdateListMatchesName);
		_app.GetEventManager().AddListener(this, ShowRewardsName);
		_args = param as Json.Value;
		SetupTabs();
		string tabType = (_args != null && !_args["tabType"].IsNull ? _args["tabType"].AsString  : defaultTab);
		SelectTab(tabType);
		// Match data is only requested when none is loaded or the first-time PvP flag is unseen;
		// rewards are requested on every entry.
		if (_app.GetProfile().PvPMatchManager.matchData == null || 
		    !_app.GetProfile().ProfileData.HasSeen(PvPMatchManager.PvpFlagFirstTime))
		{
			RefreshMatches();
		}
		RefreshRewards();
		OnEnable();
	}
	
	/// <summary>
	/// Reads the rewards array, records each reward with the tracking manager under
	/// pvp_battles_cleared, then shows them all in the rewards popup; a null or empty list shows
	/// nothing.
	/// </summary>
	private void ShowRewards(Json.Value json)
	{
		List<Reward> rewards = Json.Converter.AsObjectList<Reward>(json["rewards"], new Converter<Json.Value, Reward>(RewardFactory.CreateFromJson));
		if(rewards != null && rewards.Count > 0)
		{
			for(int i = 0; i < rewards.Count; i++)
			{
				Reward reward = rewards[i];
				_app.GetTrackingManager().AddHero(reward.ID, "pvp_battles_cleared", (int)reward.Amount);
			}
			
			RewardsV2UIController.ShowFromRewards(rewards,
			                                      RewardsV2UIController.RewardsFlowType.Mission,
			                                      "tf_pvp_collect_all_matches_rewards_title",
			                                      "tf_pvp_collect_all_matches_rewards_header");
		}
	}
	
	/// <summary>
	/// Rebuilds the current tab after an update, rebinding the tab buttons first; an unparseable
	/// tab name is logged and treated as Matches. While no tab is selected nothing happens, not
	/// even ShowRewards.
	/// </summary>
	private void UpdateListMatches(Json.Value json)
	{
		SetupTabs();
		if(!String.IsNullOrEmpty(_currentTab))
		{
			PvpTabType type = PvpTabType.Matches;
			try
			{
				type = (PvpTabType)System.Enum.Parse(typeof(PvpTabType), _currentTab);
			}
			catch (Exception e)
			{
				LoggingManager.Log("No MissionTabType found for : " + _currentTab + " " + e.Message);
			}

			switch (type)
			{
			case PvpTabType.Matches:
				SetupMatches();
				break;
			case PvpTabType.Logs:
				SetupLogs();
				break;
			case PvpTabType.Top:
				SetupLeaderboardRanks();
				break;
			case PvpTabType.Rewards:
				SetupRewards();
				break;
			}
			ShowRewards(json);
		}
	}

	/// <summary>
	/// countRevenge counts matches already won. With 5 matches and 3 won, the bar is 3/5 = 0.6 and
	/// refresh shows instead of collect; only when every match in a non-empty list is won does
	/// collect replace refresh and the bar hide.
	/// </summary>
	private void SetupMatches()
	{
		yourRankContainer.gameObject.SetActive(false);
		storeButton.gameObject.SetActive(false);
		rewardTimeLeft.gameObject.SetActive(false);

		winStreak.gameObject.SetActive(true);
		winStreakBar.gameObject.SetActive(true);
		norevenge.gameObject.SetActive(false);

		List<PvpUIController.Matches>  matches = _pvpController.GetMatchesList();
		int countRevenge = 0;
		ClearElements();

		for(int i = 0; i < matches.Count; ++i)
		{
			GameObject listItem = GameObject.Instantiate(matchesTemplate);
			listItem.SetActive(true);
			listItem.transform.SetParent(pvpElementGrid.transform);
			listItem.transform.localPosition = Vector3.zero;
			listItem.transform.localScale = Vector3.one;
			IPvpViewElement element = listItem.GetComponent<IPvpViewElement>();
			element.Setup(_app, matches[i]);
			_elements.Add(element);
			if (matches[i].BattleWon)
			{
				countRevenge++;
			}
		}

		pvpElementGrid.Reposition();
		scrollView.ResetPosition ();
		bool matchesToShow = matches.Count > 0;
		bool allMatchesWin = matchesToShow && countRevenge == matches.Count;

		winStreak.text = _loc.T("tf_pvp_winstreak", new string[] { "win", countRevenge.ToString(), "total", matches.Count.ToString() });
		winStreakLabel.text = _loc.T("tf_pvp_winstreak_label");
		winStreakBar.value = (float)countRevenge/(float)matches.Count;

		// With no first-completion reward loaded yet, rewards are requested instead of drawing the
		// streak icon.
		if (_pvpController.GetFirstCompletionReward() == null)
		{
			_app.GetProfile().PvPMatchManager.GetRewards();
		}
		else
		{
			SetupStreakReward();
		}
		
		refreshButton.gameObject.SetActive(!allMatchesWin);
		collectButton.gameObject.SetActive(allMatchesWin);

		// While the inspect-player FTUE flag is unseen, the first row is highlighted and the FTUE
		// event triggered; the cast relies on the matches template carrying a
		// PvpMatchesElementHub.
		bool newFTUE = !_app.GetProfile().ProfileData.HasSeen(FTUESeenFlags.FTUEExtraPvpInspectPlayer);
		if(newFTUE && _elements.Count > 0)
		{
			PvpMatchesElementHub f = _elements[0] as PvpMatchesElementHub;
			f.SetupFTUE();
			_app.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraPvpInspectPlayer);
		}

		if (!allMatchesWin)
		{
			// Refreshing is confirmed first: Continue runs the button's own ClickHandler and
			// closes the popup, Cancel only closes it. onClick is cleared so rebuilding the tab
			// does not stack handlers.
			refreshButton.UpdateCurrency(_pvpController.GetRefreshCost(), _loc.T("tf_pvp_refresh"), string.Empty, string.Empty, -1, false);
			Action<PopupBehaviour> OnCloseCB = (PopupBehaviour b) =>
			{
				refreshButton.ClickHandler();
				b.Close();
			};
			Action<PopupBehaviour> OnCancelCB = (PopupBehaviour b) =>
			{			
				b.Close();
			};
			refreshButton.button.onClick.Clear();
			refreshButton.button.onClick.Add(new EventDelegate(delegate()
		       {
					Helpers.QueueConfirmPopup(_loc.T("tf_pvp_loosestreak_title"), _loc.T("tf_pvp_loosestreak_des"), OnCloseCB, _loc.T("tf_continue"), OnCancelCB, _loc.T("tf_cancel"));
			   }));
		}
		else
		{
			winStreakBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Replaces any previous streak icon with one for the current first-completion reward; a null
	/// reward leaves the old icon in place.
	/// </summary>
	private void SetupStreakReward()
	{
		Reward reward = _pvpController.GetFirstCompletionReward();
		if (reward != null)
		{
			if (_winStreakRewardIcon != null)
			{
				UnityEngine.Object.Destroy(_winStreakRewardIcon.gameObject);
			}

			_winStreakRewardIcon = Helpers.CreateItemUIElementForReward(_app, reward, winStreakReward, winStreakReward, Helpers.ElementFragmentSize._52, true, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, false);
		}
	}

	/// <summary>
	/// Builds the log rows in the reverse of the controller's order and shows the norevenge label
	/// when there are no logs.
	/// </summary>
	private void SetupLogs()
	{
		refreshButton.gameObject.SetActive(false);
		collectButton.gameObject.SetActive(false);
		yourRankContainer.gameObject.SetActive(false);
		storeButton.gameObject.SetActive(false);
		rewardTimeLeft.gameObject.SetActive(false);
		winStreak.gameObject.SetActive(false);
		winStreakBar.gameObject.SetActive(false);

		List<PvpUIController.Logs> logs = _pvpController.GetLogsList();
		logs.Reverse();
		ClearElements();

		for(int i = 0; i < logs.Count; ++i)
		{
			GameObject listItem = GameObject.Instantiate(logTemplate);
			listItem.SetActive(true);
			listItem.transform.parent = pvpElementGrid.transform;
			listItem.transform.localPosition = Vector3.zero;
			listItem.transform.localScale = Vector3.one;
			IPvpViewElement element = listItem.GetComponent<IPvpViewElement>();
			element.Setup(_app, logs[i]);
			_elements.Add(element);
		}

		norevenge.gameObject.SetActive((logs.Count <= 0));
		pvpElementGrid.Reposition();
		scrollView.ResetPosition ();
	}

	/// <summary>
	/// Shows the player's own rank and icon, then fills the top list over several frames.
	/// </summary>
	private void SetupLeaderboardRanks()
	{
		yourRankContainer.gameObject.SetActive(true);
		refreshButton.gameObject.SetActive(false);
		collectButton.gameObject.SetActive(false);
		storeButton.gameObject.SetActive(false);
		rewardTimeLeft.gameObject.SetActive(false);
		winStreak.gameObject.SetActive(false);
		winStreakBar.gameObject.SetActive(false);
		norevenge.gameObject.SetActive(false);

		yourRankNumber.text = _pvpController.GetCurrentLeaderboardRank().ToString();
		yourRankIcon.spriteName = _pvpController.GetRankIcon(_pvpController.GetCurrentLeaderboardRank());

		ClearElements();

		// Started by name so ClearElements can stop it with the same string.
		StartCoroutine("InstantiateTop100");
	}

	/// <summary>
	/// Adds rows only while Top is still the current tab. At i = 0, 10, 20 and so on it repositions
	/// the grid and waits two frames, so 100 ranks are built across ten pauses rather than in one
	/// frame.
	/// </summary>
	private IEnumerator InstantiateTop100()
	{
		List<PvpUIController.LeaderboardRank> top = _pvpController.GetTopList();

		for (int i = 0; i < top.Count; ++i)
		{
			if (_currentTab == PvpTabType.Top.ToString())
			{
				GameObject skillObj = GameObject.Instantiate(topTemplate);
				skillObj.SetActive(true);
				skillObj.transform.parent = pvpElementGrid.transform;
				skillObj.transform.localPosition = Vector3.zero;
				skillObj.transform.localScale = Vector3.one;
				IPvpViewElement skillElement = skillObj.GetComponent<IPvpViewElement>();
				skillElement.Setup(_app, top[i]);
				_elements.Add(skillElement);

				if ( (i % 10) == 0)
				{
					pvpElementGrid.Reposition();
					scrollView.ResetPosition ();
					yield return null;
					yield return null;
				}
			}
		}

		pvpElementGrid.Reposition();
		scrollView.ResetPosition ();
	}

	/// <summary>
	/// Goes back one screen past this one; before OnEnter has set _app it does nothing.
	/// </summary>
	public override void OnBack()
	{
		if(_app != null)
		{
            _app.GetURLHandler().HandleURL("ui://gobackpast?uikey=" + UIKey + "&n=1&uirollback=destructive&uitransition=" + UITransitionManager.Transition.FadeOutInViaBlack);
		}
	}
	
	/// <summary>
	/// Keeps the reward countdown current while shown and watches for the rolling leaderboard
	/// changing cycle.
	/// </summary>
	void Update()
	{
		if (_app == null)
		{
			return;
		}

		if (rewardTimeLeft.isActiveAndEnabled)
		{
			rewardTimeLeft.text = PvpUIController.GetLeaderboardTimeLeft(_app);
		}

		// Note that because of the way PvP levels work, one rolling leaderboard ends when the next one begins.
		RollingLeaderboardData.RollingLeaderboardDataEntry rollingLeaderboardData = _app.GetProgressionDataManager().RollingLeaderboardData.GetEntries()[0];
		// Integer division gives the cycle index: StartDate 1000, CycleLength 600 and server time
		// 2500 give 1500 / 600 = 2, turning 3 at 2800. Any change after the first recorded index
		// requests the top list and rewards again.
		long currentRollingLeaderboardStart = _app.GetNetworkManager().CurrentServerTimeUtc - rollingLeaderboardData.StartDate;
		long currentRollingLeaderboardId = currentRollingLeaderboardStart / rollingLeaderboardData.CycleLength;
		if (currentRollingLeaderboardId != _previousRollingLeaderboardId)
		{
			if (_previousRollingLeaderboardId != -1)
			{
				RefreshTop100();
				RefreshRewards();
			}
			_previousRollingLeaderboardId = currentRollingLeaderboardId;
		}
	}

	/// <summary>
	/// Builds the league reward rows, shows the store button and countdown, then scrolls toward the
	/// player's league.
	/// </summary>
	private void SetupRewards()
	{
		refreshButton.gameObject.SetActive(false);
		collectButton.gameObject.SetActive(false);
		yourRankContainer.gameObject.SetActive(false);
		storeButton.gameObject.SetActive(true);
		rewardTimeLeft.gameObject.SetActive(true);
		winStreak.gameObject.SetActive(false);
		winStreakBar.gameObject.SetActive(false);
		norevenge.gameObject.SetActive(false);

		List<PvpUIController.PvpRewards> rewards = _pvpController.GetRewardList() ?? new List<PvpUIController.PvpRewards>();
		ClearElements();

		for (int i = 0; i < rewards.Count; ++i)
		{
			GameObject listItem = GameObject.Instantiate(rewardTemplate);
			listItem.SetActive(true);
			listItem.transform.parent = pvpElementGrid.transform;
			listItem.transform.localPosition = Vector3.zero;
			listItem.transform.localScale = Vector3.one;
			IPvpViewElement element = listItem.GetComponent<IPvpViewElement>();
			element.Setup(_app, rewards[i]);
			_elements.Add(element);
		}

		pvpElementGrid.Reposition();
		scrollView.ResetPosition ();

		// y counts rows from the current league to the list's end: 20 rewards and league 3 give y
		// = 17 and a drag amount of 17 * cellHeight / (20 * cellHeight) = 0.85. Below 5 rows y
		// becomes 0 and the view stays at its start.
		float y = rewards.Count - _pvpController.GetCurrentLeaderboardLeague();
		if(y < 5)
		{
			y = 0;
		}

		float totalScrollHeight = rewards.Count * pvpElementGrid.cellHeight;
		scrollView.SetDragAmount(0f, y*pvpElementGrid.cellHeight/totalScrollHeight, false);
	}

	/// <summary>
	/// Stops the top-list coroutine first so it cannot add rows to a grid being emptied, then tears
	/// down each row, destroys the grid's children and empties the list.
	/// </summary>
	private void ClearElements()
	{
		StopCoroutine("InstantiateTop100");

		for (int i = 0; i < _elements.Count; ++i)
		{
			_elements[i].Teardown();
		}
		
		FrameworkHelpers.ClearChildrenUnderRootObject (pvpElementGrid.transform);
		_elements.Clear ();
	}
	
	/// <summary>
	/// Reverses OnEnter: detaches the three listeners, shows the floaters hidden there and clears
	/// the rows.
	/// </summary>
	protected override void OnExit(int direction)
	{
		_app.GetEventManager().DetachListener(this, SelectTabEventName);
		_app.GetEventManager().DetachListener(this, UpdateListMatchesName);
		_app.GetEventManager().DetachListener(this, ShowRewardsName);
		FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (floatersUIController != null)
		{
			floatersUIController.ShowAll();
		}
		ClearElements();
	}
	
	public void RefreshMatches()
	{
		// Passes true where CollectAllMatchesWon passes false; the two requests differ only in
		// that flag.
		_app.GetProfile().PvPMatchManager.GetNewMatchData(true);
	}

	private void RefreshTop100()
	{
		_app.GetProfile().PvPMatchManager.GetTop100();
	}

	private void RefreshRewards()
	{
		_app.GetProfile().PvPMatchManager.GetRewards();
	}

	/// <summary>
	/// Acts only while the collect button is shown, which SetupMatches allows only when every
	/// listed match is won.
	/// </summary>
	public void CollectAllMatchesWon()
	{
		if (collectButton.gameObject.activeSelf)
		{
			_app.GetProfile().PvPMatchManager.GetNewMatchData(false);
		}
	}
	
	/// <summary>
	/// SelectTab carries a string tab name, the other two events a Json.Value cast directly.
	/// Returns false in every case.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string eventName = evt.GetName();
		if(eventName.Equals(SelectTabEventName))
		{		
			string tabType = evt.GetData() as string;
			SelectTab(tabType);
		}
		else if(eventName.Equals(UpdateListMatchesName))
		{
			Json.Value json = (Json.Value)evt.GetData();
			UpdateListMatches(json);
		}
		else if (eventName.Equals(ShowRewardsName))
		{
			Json.Value json = (Json.Value)evt.GetData();
			ShowRewards(json);
		}
		return false;
	}
	
	/// <summary>
	/// Clearing onClick first keeps repeated calls from adding duplicate handlers. A click raises
	/// the SelectTab event, so selection goes through HandleEvent like any other.
	/// </summary>
	private void SetupTabs()
	{
		for(int i = 0; i < tabs.Length; ++i)
		{
			// Declared inside the loop, so each closure captures its own tab.
			PvpTab t = tabs[i];
			t.button.onClick.Clear();
			EventDelegate.Add(t.button.onClick, delegate()
			{
				if(_app != null)
				{
					_app.GetEventManager().TriggerEvent(new ObjectEvent(SelectTabEventName, t.tabType.ToString()));
				}
			});
		}
	}
	
	/// <summary>
	/// Records the tab, writes it into the Json arguments and styles the buttons so the selected
	/// one cannot be clicked. An empty name stops after recording; an unknown name logs a warning
	/// and falls back to Matches.
	/// </summary>
	public void SelectTab(string tabType)
	{
		_currentTab = tabType;
		if(_args != null)
		{
			_args["tabType"] = Factory.CreateString(tabType);
		}
		PvpTabType type = PvpTabType.Matches;
		if (!String.IsNullOrEmpty(tabType))
		{
			try 
			{
				type = (PvpTabType)System.Enum.Parse(typeof(PvpTabType), tabType);
			} 
			catch (Exception e) 
			{
				Debug.LogWarning("No MissionTabType found for : " + tabType + " " + e.Message);
			}
		}
		else
		{
			return;
		}
		for(int i = 0; i < tabs.Length; ++i)
		{
			PvpTab t = tabs[i];
			if(t.tabType != type)
			{
				t.button.isClickEnabled = true;
				t.button.SetSpriteName("tab_unselected_missions_001");
			}
			else
			{
				t.button.isClickEnabled = false;

				t.button.SetSpriteName("tab_selected_missions_001");
			}
		}

		// Matches and Logs build from data already held, while Top and Rewards only request fresh
		// data; their rows are built when UpdateListMatches runs for the current tab.
		switch (type)
		{
		case PvpTabType.Matches:
			SetupMatches();
			break;
		case PvpTabType.Logs:
			SetupLogs();
			break;
		case PvpTabType.Top:
			RefreshTop100();
			break;
		case PvpTabType.Rewards:
			RefreshRewards();
			break;
		}
	}

	public void OnStoreClicked()
	{
		StoreHub.Show(StoreProductType.Special);
	}
}
