/*
 * Drives three parts of an alliance screen built on NGUI-style widgets: a missions tab with goal
 * progress, rewards, top contributors and reward collection; a join-request tab that lists pending
 * requests and lets the user accept or ignore them; and a base hub that turns tab-button clicks
 * into SelectTab events and manages the top bar. Each tab view registers its listeners with the
 * event manager in Setup, asks a controller for data, and rebuilds its widgets when the matching
 * event delivers the payload to HandleEvent. Teardown must detach the same event names that Setup
 * added. Request rows do not call controllers themselves; they queue events that
 * AllianceRequestHub turns into controller calls.
 */
using Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nothing but the "no active mission" label text is filled in Setup; the mission panels stay
/// hidden until an AllianceMissionsRefresh event brings data to InitMissions.
/// </summary>
public class AllianceMissionTabHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	/// <summary>
	/// Triggered at the end of every InitMissions call, even when the mission info was null.
	/// </summary>
	public const string AllianceMissionTabInitEvent = "AllianceMissionTabInitEvent";

	[SerializeField]
	private UIScrollView missionScrollView;

	[SerializeField]
	private UILabel allianceMissionHeaderLabel;

	[SerializeField]
	private UILabel currentMissionTitleLabel;

	[SerializeField]
	private UILabel currentMissionDescLabel;

	[SerializeField]
	private GameObject currentMissionGameObject;

	[SerializeField]
	private UILabel noCurrentAllianceMissionLabel;

	[SerializeField]
	private UILabel allianceObjectiveTitleLabel;

	[SerializeField]
	private UILabel allianceObjectiveCompleteLabel;

	[SerializeField]
	private UILabel allianceObjectiveRewardDescLabel;

	[SerializeField]
	private UILabel allianceObjectiveRewardLabel;

	[SerializeField]
	private UIGrid allianceObjectiveReward;

	[SerializeField]
	private UILabel allianceObjectiveRewardAmountLabel;

	[SerializeField]
	private UIProgressBar allianceProgressBar;

	[SerializeField]
	private UIWidget allianceProgressBarThumb;

	[SerializeField]
	private UILabel allianceProgressBarLabel;

	[SerializeField]
	private UISprite allianceObjectiveScrim;

	[SerializeField]
	private UILabel personalObjectiveTitleLabel;

	[SerializeField]
	private UILabel personalObjectiveCompleteLabel;

	[SerializeField]
	private UILabel personalObjectiveRewardLabel;

	[SerializeField]
	private UIGrid personalObjectiveReward;

	[SerializeField]
	private UILabel personalObjectiveRewardAmountLabel;

	[SerializeField]
	private UIProgressBar personalProgressBar;

	[SerializeField]
	private UISprite personalProgressBarFG;

	[SerializeField]
	private UIWidget personalProgressBarThumb;

	[SerializeField]
	private UILabel personalProgressBarLabel;

	[SerializeField]
	private UIButton personalObjectiveButton;

	[SerializeField]
	private UISprite personalObjectiveScrim;

	[SerializeField]
	private UIWidget nextAllianceMissionUIWidget;

	[SerializeField]
	private UILabel nextAllianceMissionHeaderLabel;

	[SerializeField]
	private UILabel nextMissionTitleLabel;

	[SerializeField]
	private UILabel nextMissionDescLabel;

	[SerializeField]
	private UIGrid contributorGrid;

	[SerializeField]
	private UIScrollView contributorScrollView;

	[SerializeField]
	private AllianceMissionContributorItemHub contributorItemTemplate;

	[SerializeField]
	private UILabel topContributorsLabel;

	[SerializeField]
	private UILabel timeRemainingLabel;

	[SerializeField]
	private InspectTooltipHub Inspect;

	/// <summary>
	/// Rows cloned from the template by InitContributors, torn down and emptied by
	/// ClearContributors.
	/// </summary>
	private List<AllianceMissionContributorItemHub> _contributors;

	private AllianceMissionController _allianceMissionController;

	private EventManager _eventManager;

	private LocalizationManager _localizationManager;

	/// <summary>
	/// Rewards of a personal goal whose progress has reached its target; OnMissionCollect shows
	/// them in the rewards popup.
	/// </summary>
	private List<Reward> _personalRewards;

	/// <summary>
	/// Set when a collect request is sent and cleared by OnMissionCollect, so repeated button
	/// presses send one request at a time.
	/// </summary>
	private bool _requestingCollect;

	/// <summary>
	/// -1 means no collectable personal goal; LoadIndividualGoal stores the goal's index once
	/// progress reaches the target.
	/// </summary>
	private int _collectableIndex = -1;

	public override void Setup(Value userData, RalveRen app)
	{
		_eventManager = app.GetEventManager();
		_allianceMissionController = app.GetAllianceMissionController();
		_localizationManager = app.GetLocalizationManager();
		_contributors = new List<AllianceMissionContributorItemHub>();
		// Kept hidden until InitMissions receives non-null info.
		missionScrollView.gameObject.SetActive(value: false);
		noCurrentAllianceMissionLabel.text = _localizationManager.T("tf_no_active_alliance_mission");
		noCurrentAllianceMissionLabel.gameObject.SetActive(value: false);
		// Listeners are added before the requests below so that refresh events raised in response
		// reach HandleEvent.
		_eventManager.AddListener(this, "AllianceMissionsRefresh");
		_eventManager.AddListener(this, "AllianceContributorsRefresh");
		_eventManager.AddListener(this, "AllianceMissionsTimerUpdate");
		_eventManager.AddListener(this, "AllianceMissionCollected");
		// The template is unparented and disabled; InitContributors clones it and activates each
		// clone, and because it no longer sits under this object, Teardown destroys it explicitly.
		contributorItemTemplate.gameObject.transform.parent = null;
		contributorItemTemplate.gameObject.SetActive(value: false);
		_allianceMissionController.RequestAllianceMissionInfo(true);
		_allianceMissionController.RequestAllianceMissionContributorInfo(true);
		topContributorsLabel.text = RalveRen.Instance.GetLocalizationManager().T("tf_top_contributors_alliance");
		// Seeds the timer label from the controller; later values arrive with
		// AllianceMissionsTimerUpdate.
		UpdateTimeLeft(_allianceMissionController.GetMissionTimeLeft());
	}

	public override void Teardown()
	{
		_eventManager.DetachListener(this, "AllianceMissionsRefresh");
		_eventManager.DetachListener(this, "AllianceContributorsRefresh");
		_eventManager.DetachListener(this, "AllianceMissionsTimerUpdate");
		_eventManager.DetachListener(this, "AllianceMissionCollected");
		// Needed because Setup detached the template from this hierarchy, so it would not be
		// destroyed with it.
		UnityEngine.Object.Destroy(contributorItemTemplate.gameObject);
		ClearContributors();
		_contributors = null;
		_allianceMissionController = null;
		_eventManager = null;
		_localizationManager = null;
	}

	/// <summary>
	/// Dispatches on event name and returns false for every event. The timer payload is unboxed
	/// with a direct cast, so it must be a boxed long.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals("AllianceMissionsTimerUpdate"))
		{
			UpdateTimeLeft((long)evt.GetData());
		}
		else if (evt.GetName().Equals("AllianceMissionsRefresh"))
		{
			InitMissions(evt.GetData() as AllianceMissionInfo);
		}
		else if (evt.GetName().Equals("AllianceContributorsRefresh"))
		{
			InitContributors(evt.GetData() as AllianceContributorsInfo);
		}
		else if (evt.GetName().Equals("AllianceMissionCollected"))
		{
			OnMissionCollect();
		}
		return false;
	}

	/// <summary>
	/// Negative input, including the default -1, is clamped to 0. With 3600 left and a current
	/// mission the live-event key is used; with 3600 left and no current mission the "time till
	/// next" key is used; with 0 or no mission info the key stays empty.
	/// </summary>
	private void UpdateTimeLeft(long timeLeft = -1L)
	{
		if (timeLeft < 0)
		{
			timeLeft = 0L;
		}
		string txt = string.Empty;
		AllianceMissionInfo currentAllianceMissionInfo = _allianceMissionController.GetCurrentAllianceMissionInfo();
		if (timeLeft != 0L && currentAllianceMissionInfo != null)
		{
			txt = ((!currentAllianceMissionInfo.HasCurrentMission()) ? "tf_time_til_next_alliance_mission" : "tf_map_frame_liveevent_time");
		}
		timeRemainingLabel.text = _localizationManager.T(txt, "time", Helpers.PrettyPrintTimeString(timeLeft, true, true, true, true));
	}

	/// <summary>
	/// Null info leaves every panel as it was, but the init event and the mark-seen request still
	/// go out.
	/// </summary>
	private void InitMissions(AllianceMissionInfo missionInfo)
	{
		if (missionInfo != null)
		{
			missionScrollView.gameObject.SetActive(value: true);
			if (missionInfo.HasCurrentMission())
			{
				currentMissionGameObject.SetActive(value: true);
				noCurrentAllianceMissionLabel.gameObject.SetActive(value: false);
				LoadMissionInfo(missionInfo);
				// LoadCollectiveGoal reads its goal without a null check, while LoadIndividualGoal
				// skips a null goal.
				LoadCollectiveGoal(missionInfo.CollectiveGoal);
				LoadIndividualGoal(missionInfo.IndividualGoal);
			}
			else
			{
				currentMissionGameObject.SetActive(value: false);
				noCurrentAllianceMissionLabel.gameObject.SetActive(value: true);
			}
			// Filled whether or not a mission is current; LoadNextGoal has no null check on the
			// goal.
			LoadNextGoal(missionInfo.NextGoal);
			// Reset after the content changes so the scroll view measures the new layout.
			missionScrollView.ResetPosition();
		}
		_eventManager.TriggerEvent(new ObjectEvent(AllianceMissionTabInitEvent, null));
		_allianceMissionController.RequestMarkSeenAllianceMission();
	}

	private void LoadMissionInfo(AllianceMissionInfo info)
	{
		allianceMissionHeaderLabel.text = _localizationManager.T("tf_collective_type_label");
		currentMissionTitleLabel.text = info.Name;
		currentMissionDescLabel.text = info.Desc;
	}

	private void LoadCollectiveGoal(AllianceMissionGoalInfo goal)
	{
		// A completed goal shows only its title and the completion label; progress, reward and
		// scrim widgets are hidden.
		allianceObjectiveTitleLabel.text = ((!goal.IsComplete) ? _localizationManager.T("tf_collective_type_label") : _localizationManager.T("tf_complete_collective_type_label"));
		allianceProgressBar.gameObject.SetActive(!goal.IsComplete);
		allianceObjectiveRewardLabel.gameObject.SetActive(!goal.IsComplete);
		allianceObjectiveScrim.gameObject.SetActive(!goal.IsComplete);
		allianceObjectiveRewardDescLabel.gameObject.SetActive(!goal.IsComplete);
		allianceObjectiveCompleteLabel.gameObject.SetActive(goal.IsComplete);
		allianceObjectiveRewardAmountLabel.gameObject.SetActive(!goal.IsComplete);
		allianceObjectiveReward.gameObject.SetActive(!goal.IsComplete);
		if (goal.IsComplete)
		{
			allianceObjectiveCompleteLabel.text = _localizationManager.T("tf_evergreen_alliance_desc");
			return;
		}
		allianceObjectiveRewardDescLabel.text = _localizationManager.T("tf_alliance_rewards_sent_via_inbox");
		allianceObjectiveRewardLabel.text = _localizationManager.T("tf_rewards");
		int progressCount = goal.ProgressCount;
		int b = goal.TargetCount;
		// Max(1, target) avoids division by zero: 3 of 10 gives 0.3, and 0 of 0 gives 0.
		allianceProgressBar.value = (float)progressCount / (float)Mathf.Max(1, b);
		allianceProgressBarLabel.text = progressCount + "/" + b;
		// The thumb only appears once some progress exists.
		allianceProgressBarThumb.gameObject.SetActive(progressCount > 0);
		allianceObjectiveScrim.GetComponent<UIWidget>().alpha = 0.3f;
		LoadRewards(goal.Rewards, allianceObjectiveReward.transform, allianceObjectiveRewardAmountLabel);
	}

	/// <summary>
	/// Three states: complete shows the completion label; progress at or above target keeps the
	/// collect button visible and stores rewards and index for collection; anything lower hides the
	/// button and shows the reward icon. A null goal leaves the personal widgets unchanged.
	/// </summary>
	private void LoadIndividualGoal(AllianceMissionGoalInfo goal)
	{
		if (goal != null)
		{
			personalObjectiveTitleLabel.text = ((!goal.IsComplete) ? _localizationManager.T("tf_individual_type_label") : _localizationManager.T("tf_complete_individual_type_label"));
			personalObjectiveRewardLabel.gameObject.SetActive(!goal.IsComplete);
			personalProgressBar.gameObject.SetActive(!goal.IsComplete);
			personalObjectiveButton.gameObject.SetActive(!goal.IsComplete);
			personalObjectiveScrim.gameObject.SetActive(!goal.IsComplete);
			personalObjectiveCompleteLabel.gameObject.SetActive(goal.IsComplete);
			personalObjectiveRewardAmountLabel.gameObject.SetActive(!goal.IsComplete);
			if (goal.IsComplete)
			{
				personalObjectiveCompleteLabel.text = _localizationManager.T("tf_evergreen_personal_desc");
				return;
			}
			int progressCount = goal.ProgressCount;
			int num = goal.TargetCount;
			personalProgressBar.value = (float)progressCount / (float)Mathf.Max(1, num);
			personalProgressBarLabel.text = progressCount + "/" + num;
			personalProgressBarThumb.gameObject.SetActive(progressCount > 0);
			// For example 5/5 uses the filled sprite and 4/5 the progress sprite.
			personalProgressBarFG.spriteName = ((progressCount >= num) ? "fillbar_fill_missions_001" : "fillbar_progress");
			// The button stays active from the SetActive(!IsComplete) call above, and storing the
			// index lets OnButtonClick send the collect request.
			if (progressCount >= num)
			{
				personalObjectiveRewardLabel.gameObject.SetActive(value: false);
				personalObjectiveScrim.gameObject.SetActive(value: false);
				personalObjectiveRewardAmountLabel.gameObject.SetActive(value: false);
				_personalRewards = goal.Rewards;
				_collectableIndex = goal.Index;
				return;
			}
			personalObjectiveScrim.GetComponent<UIWidget>().alpha = 0.3f;
			personalObjectiveRewardLabel.text = _localizationManager.T("tf_rewards");
			// The collect button is hidden while progress is below target.
			personalObjectiveButton.gameObject.SetActive(value: false);
			LoadRewards(goal.Rewards, personalObjectiveReward.transform, personalObjectiveRewardAmountLabel);
		}
	}

	private void LoadNextGoal(AllianceMissionGoalInfo goal)
	{
		// The next-mission panel is drawn at half alpha.
		nextAllianceMissionUIWidget.alpha = 0.5f;
		nextAllianceMissionHeaderLabel.text = _localizationManager.T("tf_next_mission_type_label");
		nextMissionDescLabel.text = goal.Desc;
		nextMissionTitleLabel.text = goal.Name;
	}

	/// <summary>
	/// Only the first reward is shown. A null or empty list, or a null first entry, adds nothing.
	/// Each call removes earlier children under the given transform before adding a new one.
	/// </summary>
	private void LoadRewards(List<Reward> rewards, Transform transform, UILabel label)
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(transform);
		if (rewards == null || rewards.Count <= 0)
		{
			return;
		}
		Reward reward = rewards[0];
		if (reward != null)
		{
			GameObject gameObject = new GameObject("Reward_" + reward.ID);
			UIWidgetContainer container = gameObject.AddComponent<UIWidgetContainer>();
			gameObject.transform.parent = transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			ItemRewardIconHub itemRewardIconHub = Helpers.CreateItemUIElementForReward(RalveRen.Instance, reward, container, container, Helpers.ElementFragmentSize._95, includeSpecialGlow: false, addItemIconHubInspect: false, ItemRewardIconHub.DecoratorDisplayMask.ALL);
			// The icon's first child label is hidden and the amount is shown in the given label
			// instead, e.g. Amount 5 gives "x5".
			itemRewardIconHub.GetComponentInChildren<UILabel>().gameObject.SetActive(value: false);
			label.text = "x" + reward.Amount;
		}
	}

	/// <summary>
	/// Rows are rebuilt from scratch. Row i gets reward list i; rows past the end of Rewards get an
	/// empty list, so 5 contributors with 3 reward lists leave the last 2 rows without rewards.
	/// Null info leaves the grid empty.
	/// </summary>
	private void InitContributors(AllianceContributorsInfo info)
	{
		ClearContributors();
		if (info != null)
		{
			int count = info.Rewards.Count;
			for (int i = 0; i < info.Contributors.Count; i++)
			{
				AllianceContributorEntry contributorEntry = info.Contributors[i];
				// Clones the disabled template and activates the clone.
				GameObject gameObject = UnityEngine.Object.Instantiate(contributorItemTemplate.gameObject);
				gameObject.SetActive(value: true);
				gameObject.transform.parent = contributorGrid.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				AllianceMissionContributorItemHub component = gameObject.GetComponent<AllianceMissionContributorItemHub>();
				List<Reward> rewards = ((i < count) ? info.Rewards[i] : new List<Reward>());
				component.Setup(contributorEntry, rewards, Inspect);
				_contributors.Add(component);
			}
			// Repositioned once after all rows are added, then the scroll view is reset to the new
			// bounds.
			contributorGrid.Reposition();
			contributorScrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Destroys the grid's children and tears down each tracked row. It needs _contributors to be
	/// non-null, so it cannot run after Teardown nulls the list.
	/// </summary>
	public void ClearContributors()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(contributorGrid.transform);
		for (int i = 0; i < _contributors.Count; i++)
		{
			_contributors[i].Teardown();
		}
		_contributors.Clear();
	}

	public void OnButtonClick()
	{
		// A request is sent only when LoadIndividualGoal stored a collectable index and no earlier
		// request is still pending.
		if (_collectableIndex >= 0 && !_requestingCollect)
		{
			_requestingCollect = true;
			_allianceMissionController.RequestCollectMissionRewards(_collectableIndex);
		}
	}

	/// <summary>
	/// Shows the stored personal rewards, then re-requests mission and contributor info so the tab
	/// rebuilds through the refresh events.
	/// </summary>
	public void OnMissionCollect()
	{
		_requestingCollect = false;
		RewardsV2UIController.ShowFromRewards(_personalRewards, RewardsV2UIController.RewardsFlowType.Mission, "tf_alliance_goal_collect_title", "tf_alliance_goal_collect_header");
		_allianceMissionController.RequestAllianceMissionInfo(true);
		_allianceMissionController.RequestAllianceMissionContributorInfo(true);
	}
}
/// <summary>
/// One row in the join-request list. Setup stores the applicant's data and fills name, level and
/// hero portrait; the accept and ignore buttons queue events carrying the user id, which
/// AllianceRequestHub handles.
/// </summary>
public class AllianceRequestEntryHub : MonoBehaviour
{
	public UIWidget memberHeroPicker;

	public UILabel memberName;

	public UILabel memberLevel;

	private InspectTooltipHub _inspect;

	private AllianceUserData _userData;

	public string GetUserId()
	{
		return _userData.userId;
	}

	/// <summary>
	/// Setup must run before any other member, since they all read _userData; PopulateUI runs
	/// before the tooltip reference is stored.
	/// </summary>
	public void Setup(AllianceUserData userData, InspectTooltipHub Inspect)
	{
		_userData = userData;
		PopulateUI();
		_inspect = Inspect;
	}

	private void PopulateUI()
	{
		memberName.text = _userData.name;
		LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		// The level is formatted with the standard number format and current culture and passed to
		// the level-bar key as "value".
		string text = localizationManager.T("tf_herolevel_levelbar", "value", _userData.level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		memberLevel.text = text;
		// The portrait is built from a one-element list holding the applicant's character.
		Helpers.AddCharacterUItoComponent(new List<CharacterInstance>
		{
			_userData.character
		}, protoDB, memberHeroPicker, _userData.character.ProtoID, _userData.character.Rank, isLocked: false, isNew: false);
	}

	public void Teardown()
	{
	}

	public void OnAcceptButton()
	{
		// AllianceRequestHub listens for this name and forwards the user id to the join
		// controller's AcceptRequest.
		ObjectEvent evt = new ObjectEvent(AllianceRequestHub.AcceptRequest, _userData.userId);
		RalveRen.Instance.GetEventManager().QueueEvent(evt);
	}

	public void OnIgnoreButton()
	{
		ObjectEvent evt = new ObjectEvent(AllianceRequestHub.IgnoreRequest, _userData.userId);
		RalveRen.Instance.GetEventManager().QueueEvent(evt);
	}

	public void InspectPlayerTooltip()
	{
		// InspectPlayer is passed as the tooltip's callback.
		_inspect.Setup(_userData.name, _userData.userId, "alliance_request_inspect", InspectPlayer, null, null);
	}

	public void InspectPlayer()
	{
		// OpenProfile receives the fetched profile and opens the team inspect view.
		RalveRen.Instance.GetProfile().PerformInspectProfile(_userData.userId, OpenProfile);
	}

	private void OpenProfile(IProfile profile)
	{
		RalveRen.Instance.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
	}
}
/// <summary>
/// Lists pending join requests for the alliance. Setup loads the row prefab, subscribes to row and
/// controller events, and requests the request list and alliance info; HandleEvent rebuilds or
/// trims the list and keeps the member count text current.
/// </summary>
public class AllianceRequestHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	public UIScrollView scrollView;

	public UIGrid elementGrid;

	public UILabel noRequestLabel;

	public InspectTooltipHub Inspect;

	public UILabel memberCount;

	/// <summary>
	/// Event names queued by AllianceRequestEntryHub buttons; the hub subscribes to both in Setup.
	/// </summary>
	public static readonly string AcceptRequest = "AcceptRequest";

	public static readonly string IgnoreRequest = "IgnoreRequest";

	private AllianceUserData _userData;

	private List<AllianceRequestEntryHub> _requestEntryList;

	private static string prefabsUIPath = "Prefabs/UI/";

	private GameObject _entryObject;

	private RalveRen _app;

	private LocalizationManager _loc;

	private EventManager _eventMgr;

	private AllianceConfigManager _configManager;

	/// <summary>
	/// Displayed in the member count text and passed to AcceptRequest; raised by one locally each
	/// time an accept succeeds.
	/// </summary>
	private int _currentMemberCount;

	public override void Setup(Value data, RalveRen app)
	{
		_entryObject = Resources.Load<GameObject>(prefabsUIPath + "AllianceRequestEntryUI");
		_requestEntryList = new List<AllianceRequestEntryHub>();
		memberCount.text = string.Empty;
		_app = app;
		_loc = _app.GetLocalizationManager();
		// The alliance id used for the request list and accept/reject calls comes from this parsed
		// data, while the info request below reads the "AllianceId" key directly.
		_userData = new AllianceUserData(data);
		_configManager = _app.GetAllianceConfigManager();
		_eventMgr = _app.GetEventManager();
		_eventMgr.AddListener(this, AcceptRequest);
		_eventMgr.AddListener(this, IgnoreRequest);
		_eventMgr.AddListener(this, AllianceJoinController.OnRequestListSuccessAction);
		_eventMgr.AddListener(this, AllianceJoinController.OnAcceptRequestSuccessAction);
		_eventMgr.AddListener(this, AllianceJoinController.OnAcceptRequestFailureAction);
		_eventMgr.AddListener(this, AllianceJoinController.OnRejectRequestSuccessAction);
		_eventMgr.AddListener(this, AllianceJoinController.OnRejectRequestFailureAction);
		_eventMgr.AddListener(this, AllianceController.OnAllianceInfoSuccessAction);
		_app.GetAllianceJoinController().GetRequestList(_userData.allianceId);
		_app.GetAllianceController().GetAllianceInfo(data["AllianceId"].AsString);
	}

	private void OnGetAllianceInfo(AllianceInfoData allianceInfo)
	{
		_currentMemberCount = allianceInfo.numMembers;
		UpdateCurentMemberCount();
	}

	private void UpdateCurentMemberCount()
	{
		// For example 12 members with a maximum of 30 gives "12/30 " followed by the localized
		// members text.
		memberCount.text = _currentMemberCount + "/" + _configManager.allianceMaximumMembers + " " + _app.GetLocalizationManager().T("tf_members");
	}

	/// <summary>
	/// Replaces every row with one per user, then shows the empty label only when no rows remain.
	/// </summary>
	private void ProcessRequestList(List<AllianceUserData> userDataArray)
	{
		ClearEntries();
		for (int i = 0; i < userDataArray.Count; i++)
		{
			AddEntry(userDataArray[i]);
		}
		elementGrid.Reposition();
		scrollView.ResetPosition();
		if (_requestEntryList.Count > 0)
		{
			noRequestLabel.gameObject.SetActive(value: false);
		}
		else
		{
			noRequestLabel.gameObject.SetActive(value: true);
		}
	}

	public override void Teardown()
	{
		// Listeners are detached only if Setup got as far as storing the event manager.
		if (_eventMgr != null)
		{
			_eventMgr.DetachListener(this, AcceptRequest);
			_eventMgr.DetachListener(this, IgnoreRequest);
			_eventMgr.DetachListener(this, AllianceJoinController.OnRequestListSuccessAction);
			_eventMgr.DetachListener(this, AllianceJoinController.OnAcceptRequestSuccessAction);
			_eventMgr.DetachListener(this, AllianceJoinController.OnAcceptRequestFailureAction);
			_eventMgr.DetachListener(this, AllianceJoinController.OnRejectRequestSuccessAction);
			_eventMgr.DetachListener(this, AllianceJoinController.OnRejectRequestFailureAction);
			_eventMgr.DetachListener(this, AllianceController.OnAllianceInfoSuccessAction);
		}
		_eventMgr = null;
		ClearEntries();
		_requestEntryList = null;
		_loc = null;
		_app = null;
	}

	/// <summary>
	/// The row count is captured first; if handling changes it (list reload, accepted or rejected
	/// request), the new count is queued as UpdateAllianceRequestValue, e.g. 3 rows with one
	/// accepted queues 2. Failure events show a popup with the error text from the payload.
	/// </summary>
	public virtual bool HandleEvent(IEvent evt)
	{
		int count = _requestEntryList.Count;
		string name = evt.GetName();
		if (name.Equals(AcceptRequest))
		{
			string userId = (string)evt.GetData();
			// Passes the locally tracked member count along with the request.
			_app.GetAllianceJoinController().AcceptRequest(userId, _userData.allianceId, _currentMemberCount);
		}
		else if (name.Equals(IgnoreRequest))
		{
			string userId = (string)evt.GetData();
			_app.GetAllianceJoinController().RejectRequest(userId, _userData.allianceId);
		}
		else if (name.Equals(AllianceJoinController.OnRequestListSuccessAction))
		{
			List<AllianceUserData> list = evt.GetData() as List<AllianceUserData>;
			if (list != null)
			{
				ProcessRequestList(list);
			}
		}
		else if (name.Equals(AllianceJoinController.OnAcceptRequestSuccessAction))
		{
			string acceptedUserId = (string)evt.GetData();
			OnAcceptRequest(acceptedUserId);
		}
		else if (name.Equals(AllianceJoinController.OnAcceptRequestFailureAction))
		{
			string errorMessage = evt.GetData() as string;
			Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), errorMessage, null, null);
		}
		else if (name.Equals(AllianceJoinController.OnRejectRequestSuccessAction))
		{
			string rejectedUserId = (string)evt.GetData();
			OnRejectRequest(rejectedUserId);
		}
		else if (name.Equals(AllianceJoinController.OnRejectRequestFailureAction))
		{
			string errorMessage = evt.GetData() as string;
			Helpers.QueueBasicPopup(_loc.T("tf_request_failed"), errorMessage, null, null);
		}
		else if (name.Equals(AllianceController.OnAllianceInfoSuccessAction))
		{
			AllianceInfoData allianceInfo = evt.GetData() as AllianceInfoData;
			OnGetAllianceInfo(allianceInfo);
		}
		if (count != _requestEntryList.Count)
		{
			_eventMgr.QueueEvent(new ObjectEvent("UpdateAllianceRequestValue", _requestEntryList.Count));
		}
		return false;
	}

	private void OnAcceptRequest(string userId)
	{
		RemoveEntry(userId);
		// The count is updated locally instead of requesting alliance info again.
		_currentMemberCount++;
		UpdateCurentMemberCount();
		elementGrid.Reposition();
		scrollView.ResetPosition();
	}

	private void OnRejectRequest(string userId)
	{
		RemoveEntry(userId);
		elementGrid.Reposition();
		scrollView.ResetPosition();
	}

	private void ClearEntries()
	{
		for (int i = 0; i < _requestEntryList.Count; i++)
		{
			ClearEntry(_requestEntryList[i]);
		}
		_requestEntryList.Clear();
	}

	/// <summary>
	/// The row is removed from the grid before Destroy, since Unity destroys objects at the end of
	/// the frame and a Reposition in between would still include it.
	/// </summary>
	private void ClearEntry(AllianceRequestEntryHub entry)
	{
		entry.Teardown();
		elementGrid.RemoveChild(entry.transform);
		UnityEngine.Object.Destroy(entry.gameObject);
	}

	/// <summary>
	/// Removes the first row whose user id matches; an unknown id changes nothing.
	/// </summary>
	private void RemoveEntry(string userId)
	{
		AllianceRequestEntryHub allianceRequestEntryHub = _requestEntryList.Find((AllianceRequestEntryHub x) => x.GetUserId() == userId);
		if (allianceRequestEntryHub != null)
		{
			ClearEntry(allianceRequestEntryHub);
			_requestEntryList.Remove(allianceRequestEntryHub);
		}
	}

	private void AddEntry(AllianceUserData userData)
	{
		AllianceRequestEntryHub allianceRequestEntryHub = FrameworkUIHelpers.InstantiateUIPrefab<AllianceRequestEntryHub>(_entryObject, elementGrid);
		int widgetDepth = FrameworkUIHelpers.GetWidgetDepth(elementGrid.gameObject.transform);
		// Gives the new row a depth range starting one above the grid's depth.
		UILayer.OffsetDepth(allianceRequestEntryHub.gameObject, widgetDepth + 1, widgetDepth + 1000);
		allianceRequestEntryHub.Setup(userData, Inspect);
		allianceRequestEntryHub.transform.localPosition = Vector3.zero;
		allianceRequestEntryHub.transform.localScale = Vector3.one;
		_requestEntryList.Add(allianceRequestEntryHub);
	}
}
/// <summary>
/// Base for alliance screens. OnEnter subscribes to SelectTab, shows the top bar, parses the
/// requested tab from the parameter and fires SelectTab, which subclasses handle by overriding
/// SelectTab; OnExit tears down the current tab and detaches the listener.
/// </summary>
public class BaseAllianceHUB : UIElement, IEventListener
{
	public enum AllianceTabType
	{
		Alliance,
		Members,
		Store,
		Requests,
		Create,
		Join,
		Missions,
		Leaderboard,
		/// <summary>
		/// Marks that no tab is selected: the initial value and the value after TeardownCurrentTab.
		/// </summary>
		None
	}

	[Serializable]
	public class AllianceTab
	{
		public AllianceTabType tabType;

		public UIButton button;

		public UISprite bg;

		public UILabel label;

		public string emptyListLocKey;
	}

	/// <summary>
	/// Contract for tab content: Setup when created, Teardown before TeardownCurrentTab destroys
	/// the object.
	/// </summary>
	public abstract class AllianceViewElement : MonoBehaviour
	{
		public abstract void Setup(Value data, RalveRen app);

		public abstract void Teardown();
	}

	public static readonly string SelectTabEventName = "SelectTab";

	protected AllianceViewElement _currentUI;

	protected RalveRen _app;

	private UITopBarHub _topBarHub;

	[SerializeField]
	protected AllianceTab[] tabs;

	protected AllianceTabType _currentTab = AllianceTabType.None;

	protected static string prefabsUIPath = "Prefabs/UI/";

	public virtual string GetTopBarName()
	{
		return "tf_alliance_topbar_title";
	}

	/// <summary>
	/// Does nothing here; subclasses override it to switch tabs.
	/// </summary>
	public virtual void SelectTab(object tabName)
	{
	}

	public void SetupTabs()
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			// Declared inside the loop so each click handler captures its own tab rather than a
			// shared variable.
			AllianceTab tab = tabs[i];
			// Clearing first keeps repeated SetupTabs calls from stacking handlers on a button.
			tab.button.onClick.Clear();
			EventDelegate.Add(tab.button.onClick, delegate
			{
				if (_app != null)
				{
					_app.GetEventManager().TriggerEvent(new ObjectEvent(SelectTabEventName, tab.tabType));
				}
			});
		}
	}

	public virtual bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if (name.Equals(SelectTabEventName))
		{
			SelectTab(evt.GetData());
		}
		return false;
	}

	/// <summary>
	/// The listener is added before SelectTab is triggered so this hub receives it. The parameter
	/// must be a Value whose "tabType" names an AllianceTabType member, or Enum.Parse throws.
	/// </summary>
	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (floatersUIController != null)
		{
			floatersUIController.HideAll();
		}
		_app.GetEventManager().AddListener(this, SelectTabEventName);
		if (_app.GetAllianceController().GetAllianceCacheProfile().JustJoinedAlliance)
		{
			_app.GetAllianceController().SetJustJoinedAllianceFlag();
		}
		if (_app.GetAllianceController().GetAllianceCacheProfile().JustRejectedByAlliance)
		{
			_app.GetAllianceController().SetJustRejectedbyAllianceFlag();
		}
		SetupTabs();
		// OnEnable creates the top bar only once _app is set, so it is called again here after the
		// assignment; the null check on _topBarHub keeps a second bar from being created.
		OnEnable();
		Value value = param as Value;
		string asString = value["tabType"].AsString;
		AllianceTabType allianceTabType = (AllianceTabType)Enum.Parse(typeof(AllianceTabType), asString);
		if (_app != null)
		{
			_app.GetEventManager().TriggerEvent(new ObjectEvent(SelectTabEventName, allianceTabType));
		}
		_currentTab = allianceTabType;
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		ProfileData profileData = _app.GetProfile().ProfileData;
		bool enableFTUE = _app.GetGlobalConfig().enableFTUE;
		// TryMarkAsSeen is evaluated last, so the flag is only marked and the popup queued when
		// FTUE is enabled and the earlier step has been seen.
		if (enableFTUE && profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneSwapEnd) && profileData.TryMarkAsSeen(FTUESeenFlags.FTUEExtraAllianceSocial, RalveRen.Instance.GetTrackingManager()))
		{
			Helpers.QueueBasicPopup(localizationManager.T("tf_alliance_social_ftue_title"), localizationManager.T("tf_alliance_social_ftue_desc"), localizationManager.T("tf_okay"), null);
		}
	}

	protected override void OnExit(int direction)
	{
		// The tab is torn down before the listener is detached and floaters are shown again.
		TeardownCurrentTab();
		_app.GetEventManager().DetachListener(this, SelectTabEventName);
		FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (floatersUIController != null)
		{
			floatersUIController.ShowAll();
		}
	}

	/// <summary>
	/// Does nothing when no tab is shown; otherwise tears down, destroys and forgets the tab and
	/// resets the tab type to None.
	/// </summary>
	protected void TeardownCurrentTab()
	{
		if (_currentUI != null)
		{
			_currentUI.Teardown();
			UnityEngine.Object.Destroy(_currentUI.gameObject);
			_currentUI = null;
			_currentTab = AllianceTabType.None;
		}
	}

	private void OnEnable()
	{
		if (_app != null && _topBarHub == null)
		{
			UITopBarHub.UITopBarParams parms = new UITopBarHub.UITopBarParams
			{
				name = _app.GetLocalizationManager().T(GetTopBarName()),
				includeNativeShare = true,
				currencies = new List<string>
				{
					Currency.HeroPoints,
					Currency.Alliance
				}
			};
			_topBarHub = UITopBarHub.Show(parms);
		}
	}

	/// <summary>
	/// Removes the top bar when the object is disabled so a later OnEnable or OnEnter can create a
	/// fresh one.
	/// </summary>
	private void OnDisable()
	{
		if (_topBarHub != null)
		{
			_topBarHub.Remove();
			_topBarHub = null;
		}
	}
}
