/*
 * Shows the alliance leaderboard tab: Setup subscribes to three events and asks the mission
 * controller for leaderboard data. Event handlers then build leaderboard rows, reward rows and the
 * player's rank text. Update rewrites the cooldown text every frame while _loc is set, which means
 * between Setup and Teardown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AllianceLeaderboardTabHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UIGrid elementGrid;
	[SerializeField]
	private GameObject LeaderboardEntryTemplate;
	[SerializeField]
	private UILabel YourRank;
	[SerializeField]
	private UILabel CoolDownTimer;


	[SerializeField]
	private UIScrollView rewardScrollView;
	[SerializeField]
	private UIGrid rewardElementGrid;
	[SerializeField]
	private GameObject RewardTemplate;

	private AllianceMissionController _allianceMissionController;
	private LocalizationManager _loc;
	private RalveRen _app;
	private EventManager _eventManager;

	/// <summary>
	/// Row components created by OnTopAlliancesUpdate; UpdateDisplay tears them down but does not
	/// clear the list.
	/// </summary>
	private List<AllianceMissionLeaderBEntryHub> _elements = new List<AllianceMissionLeaderBEntryHub>();
	private List<AllianceLeaderboardRewardHub> _rewardElements = new List<AllianceLeaderboardRewardHub>();

	public override void Setup (Json.Value userData, RalveRen app)
	{
		_app = app;
		_loc = _app.GetLocalizationManager();
		_allianceMissionController = _app.GetAllianceMissionController();
		_eventManager = _app.GetEventManager();
		_eventManager.AddListener(this, "AllianceTopRefresh");
		_eventManager.AddListener(this, "AllianceTopRewardsRefresh");
		_eventManager.AddListener(this, "AllianceTopRankRefresh");
		
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		for (int i = 0; i < this._elements.Count; i++)
		{
			AllianceMissionLeaderBEntryHub element = this._elements[i];
			element.Teardown();
		}
		FrameworkHelpers.ClearChildrenUnderRootObject(this.elementGrid.transform, null);

		// The grid is filled only when HandleEvent later receives AllianceTopRefresh.
		_allianceMissionController.RequestAllianceLeaderboardInfo(true);
	}

	public void OnRankUpdate(AllianceScoreRank scoreRank)
	{
		YourRank.text = _loc.T("tf_alliance_mission_yourrank_yourscore", new string[]{"rank", scoreRank.AllianceRank.ToString(), "score", scoreRank.AllianceScore.ToString()});
	}

	/// <summary>
	/// Adds one row per alliance to the grid without removing earlier rows, then lays out the grid
	/// and resets the scroll.
	/// </summary>
	public void OnTopAlliancesUpdate(List<AllianceLeaderboardData> alliances)
	{
		for(int i = 0; i < alliances.Count; i++)
		{
			AllianceLeaderboardData data = alliances[i];

			GameObject obj = GameObject.Instantiate(LeaderboardEntryTemplate) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = this.elementGrid.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;

			AllianceMissionLeaderBEntryHub component = obj.GetComponent<AllianceMissionLeaderBEntryHub>();
			component.Setup(_loc, data);

			_elements.Add(component);
		}

		this.elementGrid.Reposition();
		scrollView.ResetPosition();
	}

	public void OnRewardsUpdate(List<AllianceLeaderboardRewardsData> rewards)
	{
		// Unlike the leaderboard grid, the reward grid is emptied on every update; _rewardElements
		// still keeps the earlier components.
		FrameworkHelpers.ClearChildrenUnderRootObject(this.rewardElementGrid.transform, null);

		for (int i = 0; i < rewards.Count; i++)
		{
			GameObject obj = GameObject.Instantiate(RewardTemplate) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = this.rewardElementGrid.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;

			AllianceLeaderboardRewardHub component = obj.GetComponent<AllianceLeaderboardRewardHub>();
			component.Setup(rewards[i].Rewards, rewards[i].Title, _app);

			_rewardElements.Add(component);
		}

		rewardElementGrid.Reposition();
		rewardScrollView.ResetPosition();
	}

	/// <summary>
	/// Setting _loc to null stops Update's timer. _eventManager is used without a null check, so
	/// Teardown must follow Setup.
	/// </summary>
	public override void Teardown()
	{
		_app = null;
		_loc = null;
		_allianceMissionController = null;
		_eventManager.DetachListener(this, "AllianceTopRefresh");
		_eventManager.DetachListener(this, "AllianceTopRewardsRefresh");
		_eventManager.DetachListener(this, "AllianceTopRankRefresh");
		_eventManager = null;
	}

	/// <summary>
	/// Runs every frame and formats the seconds left, read fresh from the controller each time.
	/// </summary>
	private void Update()
	{
		if (_loc != null)
		{
			long timeLeftInSeconds = _allianceMissionController.GetCurrentAllianceLeaderboardTimeLeft();
			CoolDownTimer.text = _loc.T("tf_alliance_mission_leaderboard_cooldown", new string[]{"time", TimeHelpers.FormatTimeRemaining(_loc, timeLeftInSeconds)});
		}
	}

	#region IEventListener implementation
	public bool HandleEvent (IEvent evt)
	{
		if (evt.GetName().Equals("AllianceTopRefresh"))
		{
			OnTopAlliancesUpdate(evt.GetData() as List<AllianceLeaderboardData>);
		}
		else if (evt.GetName().Equals("AllianceTopRewardsRefresh"))
		{
			OnRewardsUpdate(evt.GetData() as List<AllianceLeaderboardRewardsData>);
		}
		else if (evt.GetName().Equals("AllianceTopRankRefresh"))
		{
			// A direct cast, so data of another type throws rather than giving null as the other
			// two branches do.
			OnRankUpdate((AllianceScoreRank)evt.GetData());
		}

		return false;
	}
	#endregion

}
