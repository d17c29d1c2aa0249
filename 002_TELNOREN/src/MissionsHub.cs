/*
 * Drives a tabbed missions screen. Entering it registers four event-manager listeners, sets up the
 * tabs, picks a starting tab and fills a grid with one cloned item per visible mission. Exiting
 * detaches those listeners and clears the items. Tab clicks do not switch tabs directly: they
 * raise a select-tab event, and HandleEvent routes it back into SelectTab. SelectTab marks the
 * chosen tab, stores it in _currentTab and calls DrawItems to rebuild the grid. DrawItems looks up
 * the category for _currentTab in a static tab-to-category map, so a tab must be selected before
 * any redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionsHub : UIElement, IEventListener
{
	public static readonly string UIKey = "watchtower.missions";

	/// <summary>
	/// Used both to raise and to handle tab changes; the event data is the tab type's name as a
	/// string, such as "StoryMissions".
	/// </summary>
	public static readonly string SelectTabEventName = "SelectTab";

	private RalveRen _app;

	private UITopBarHub _topBarHub;

	[SerializeField]
	private MissionsTab[] tabs;

	[SerializeField]
	private UIGrid missionItems;

	[SerializeField]
	private MissionsItemHub templateHub;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel emptyListLabel;

	[SerializeField]
	private UILabel dailyTimeLeftLabel;

	[SerializeField]
	private GameObject androidAchievementsButton;

	[SerializeField]
	private UIButton missionsInfoButton;

	private List<MissionsItemHub> _hubs = new List<MissionsItemHub>();

	/// <summary>
	/// Original parent of the achievements button, captured in OnEnable; ClearItems moves the
	/// button back here so it is not among the grid's children when those are cleared.
	/// </summary>
	private Transform scrollContainer;

	[SerializeField]
	private BadgeBehaviour dailyBadge;

	[SerializeField]
	private BadgeBehaviour storyBadge;

	/// <summary>
	/// Assigned only in SelectTab, to the tab whose type matches the selection; DrawItems,
	/// HandleEvent and TriggerBaneFTUE read it.
	/// </summary>
	private MissionsTab _currentTab;

	/// <summary>
	/// Prevents a second social authentication request from starting while one is pending;
	/// ResolveCallback resets it.
	/// </summary>
	private bool _performingSocialAuth;

	/// <summary>
	/// Maps each tab to the category string the missions controller and mission prototypes use; the
	/// static constructor fills it once for all three tab types.
	/// </summary>
	private static Dictionary<MissionTabType, string> _typesToCategory;

	[Serializable]
	public class MissionsTab
	{
		public MissionTabType tabType;

		public UIButton button;

		public UISprite enabledButton;

		public UISprite disabledButton;

		public UILabel label;

		public string emptyListLocKey;
	}

	public enum MissionTabType
	{
		DailyMissions = 0,
		StoryMissions = 1,
		Achievements = 2,
	}

	static MissionsHub()
	{
		_typesToCategory = new Dictionary<MissionTabType, string>
		{
			{
				MissionTabType.Achievements,
				"Achievement"
			},
			{
				MissionTabType.DailyMissions,
				"Daily"
			},
			{
				MissionTabType.StoryMissions,
				"Story"
			}
		};
	}

	/// <summary>
	/// Creates the top bar only while none exists; OnDisable removes it and nulls the field, so the
	/// next enable builds a fresh one.
	/// </summary>
	private void OnEnable()
	{
		RalveRen instance = RalveRen.Instance;
		if (instance != null && _topBarHub == null)
		{
			UITopBarHub.UITopBarParams parameters = new UITopBarHub.UITopBarParams
			{
				name = instance.GetLocalizationManager().T("tf_mappve_storymission"),
				currencies = new List<string>()
			};
			_topBarHub = UITopBarHub.Show(parameters);
			_topBarHub.gameObject.name += " (MissionsUI)";
			scrollContainer = androidAchievementsButton.transform.parent;
		}
	}

	private void OnDisable()
	{
		if (_topBarHub != null)
		{
			_topBarHub.Remove();
			_topBarHub = null;
		}
	}

	/// <summary>
	/// The template is detached from the grid and hidden, so clearing the grid's children leaves it
	/// intact and only its clones show. SetupTabs must run before SelectTab because SelectTab draws
	/// the items. A null or non-string param lets SelectTab choose the tab itself.
	/// </summary>
	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		templateHub.gameObject.transform.parent = null;
		templateHub.gameObject.SetActive(false);
		SetupTabs();
		SelectTab(param as string);
		UpdateTimeLeft();
		_app.GetEventManager().AddListener(this, SelectTabEventName);
		_app.GetEventManager().AddListener(this, MissionsUC.UpdateMissionsEventName);
		_app.GetEventManager().AddListener(this, MissionsUC.DailyMissionTimerEventName);
		_app.GetEventManager().AddListener(this, MissionsUC.DailyMissionCollectedName);
		dailyBadge.Setup(new MissionListBadgeContext
		{
			missionsDelegate = () => RalveRen.Instance.GetProfile().MissionManager.Missions
		});
		storyBadge.Setup(new MissionListBadgeContext
		{
			missionsDelegate = () => RalveRen.Instance.GetProfile().MissionManager.Missions
		});
		// On the first visit the dailies explanation is shown, and the bane tutorial starts only
		// when it closes. The flag is saved right away, so the explanation appears once.
		if (!_app.GetOptionsManager().GetBoolSlow(MissionsUC.HasSeenDailyExplanationFlag))
		{
			MissionsDailiesExplanationHub.Show(50, null, delegate
			{
				TriggerBaneFTUE();
			});
			_app.GetOptionsManager().SetBoolSlow(MissionsUC.HasSeenDailyExplanationFlag, true);
		}
		else if (_app.GetGlobalConfig().enableFTUE)
		{
			string storyCategory;
			_typesToCategory.TryGetValue(MissionTabType.StoryMissions, out storyCategory);
			// When the story category's tutorial mission is already completed the bane tutorial
			// starts now; otherwise both extra-bane seen flags are marked instead.
			if (_app.GetMissionsController().IsFTUEMissionCompleted(storyCategory))
			{
				TriggerBaneFTUE();
			}
			else
			{
				TrackingManager trackingManager = _app.GetTrackingManager();
				ProfileData profileData = _app.GetProfile().ProfileData;
				profileData.TryMarkAsSeen(FTUESeenFlags.FTUEExtraBaneStarted, trackingManager);
				profileData.TryMarkAsSeen(FTUESeenFlags.FTUEExtraBaneEnded, trackingManager);
			}
		}
		RalveRen.Instance.CoroutineRunner.StartCoroutine(RepositionAfterOneFrame());
	}

	/// <summary>
	/// Mirrors OnEnter. Nulling _app at the end makes tab-click delegates and a late auth callback
	/// do nothing, because both check for null.
	/// </summary>
	protected override void OnExit(int direction)
	{
		dailyBadge.Teardown();
		storyBadge.Teardown();
		_app.GetEventManager().DetachListener(this, SelectTabEventName);
		_app.GetEventManager().DetachListener(this, MissionsUC.UpdateMissionsEventName);
		_app.GetEventManager().DetachListener(this, MissionsUC.DailyMissionTimerEventName);
		_app.GetEventManager().DetachListener(this, MissionsUC.DailyMissionCollectedName);
		UnityEngine.Object.Destroy(templateHub.gameObject);
		ClearItems();
		_app = null;
	}

	private void SetupTabs()
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			MissionsTab tab = tabs[i];
			// Each delegate captures its own loop-local tab, so each button raises the event for
			// its own tab type.
			EventDelegate.Add(tab.button.onClick, delegate
			{
				if (_app != null)
				{
					_app.GetEventManager().TriggerEvent(new ObjectEvent(SelectTabEventName, tab.tabType.ToString()));
				}
			});
			// The label's serialized text is treated as a localization key and replaced with its
			// translation.
			tab.label.text = _app.GetLocalizationManager().T(tab.label.text);
			UpdateDailyMissionsTab(tab);
		}
	}

	/// <summary>
	/// Only the daily tab changes: once mission tier 1 is completed it switches to the legend
	/// sprite pair, otherwise it uses the store tab sprites.
	/// </summary>
	private void UpdateDailyMissionsTab(MissionsTab t)
	{
		if (t.tabType == MissionTabType.DailyMissions)
		{
			MissionManager missionManager = _app.GetProfile().MissionManager;
			if (missionManager.IsMissionTierCompleted(1))
			{
				t.enabledButton.spriteName = "tab_dailymission_legend";
				t.disabledButton.spriteName = "tab_dailymission_legend_unselected";
			}
			else
			{
				t.enabledButton.spriteName = "store_tab_selected_001";
				t.disabledButton.spriteName = "store_tab_unselected_001";
			}
		}
	}

	/// <summary>
	/// A non-empty name is parsed into the enum, so "Achievements" gives 2; a failed parse is
	/// logged and the daily tab is kept. With no name, the first category in the map that has a
	/// completed mission wins, else the daily tab is used.
	/// </summary>
	private void SelectTab(string tabType)
	{
		MissionTabType missionTabType = MissionTabType.DailyMissions;
		if (!string.IsNullOrEmpty(tabType))
		{
			try
			{
				missionTabType = (MissionTabType)(int)Enum.Parse(typeof(MissionTabType), tabType);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("No MissionTabType found for : " + tabType + " " + ex.Message);
			}
		}
		else
		{
			foreach (KeyValuePair<MissionTabType, string> typesToCategory in _typesToCategory)
			{
				if (_app.GetMissionsController().HasACompletedMissionInCategory(typesToCategory.Value))
				{
					missionTabType = typesToCategory.Key;
					break;
				}
			}
		}
		// The info button's sprite is shown only on the daily tab.
		missionsInfoButton.GetComponent<UISprite>().enabled = missionTabType == MissionTabType.DailyMissions;
		for (int i = 0; i < tabs.Length; i++)
		{
			MissionsTab missionsTab = tabs[i];
			// Unselected tabs stay clickable with their selected sprite hidden; the selected tab
			// ignores clicks, so it cannot reselect itself.
			if (missionsTab.tabType != missionTabType)
			{
				missionsTab.button.isClickEnabled = true;
				missionsTab.enabledButton.enabled = false;
			}
			else
			{
				missionsTab.button.isClickEnabled = false;
				missionsTab.enabledButton.enabled = true;
				_currentTab = missionsTab;
			}
			UpdateDailyMissionsTab(missionsTab);
		}
		if (_app.GetGlobalConfig().enableFTUE && missionTabType == MissionTabType.DailyMissions)
		{
			_app.GetFTUEManager().TriggerEvent(FTUETrigger.LegendaryDailyMissionsTrigger);
		}
		DrawItems();
	}

	/// <summary>
	/// Tears down each hub before clearing the grid's children. The achievements button is moved
	/// out first so it survives the clear.
	/// </summary>
	private void ClearItems()
	{
		for (int i = 0; i < _hubs.Count; i++)
		{
			MissionsItemHub missionsItemHub = _hubs[i];
			missionsItemHub.Teardown();
		}
		_hubs.Clear();
		androidAchievementsButton.transform.parent = scrollContainer;
		FrameworkHelpers.ClearChildrenUnderRootObject(missionItems.transform);
	}

	private void DrawItems()
	{
		ClearItems();
		string category = null;
		_typesToCategory.TryGetValue(_currentTab.tabType, out category);
		List<MissionInstance> missions = _app.GetMissionsController().GetMissions(category);
		MissionManager missionManager = RalveRen.Instance.GetProfile().MissionManager;
		ProtoDBManager protoDB = _app.GetProtoDB();
		// Empty-state handling: with no missions, the achievements tab shows the platform
		// achievements button inside the grid, the story tab shows its localized empty-list text,
		// and the daily tab shows neither.
		if (missions.Count > 0)
		{
			emptyListLabel.gameObject.SetActive(false);
			androidAchievementsButton.SetActive(false);
		}
		else if (_currentTab.tabType == MissionTabType.Achievements)
		{
			emptyListLabel.gameObject.SetActive(false);
			androidAchievementsButton.SetActive(true);
			androidAchievementsButton.transform.parent = missionItems.transform;
		}
		else
		{
			androidAchievementsButton.SetActive(false);
			if (_currentTab.tabType != MissionTabType.DailyMissions)
			{
				emptyListLabel.gameObject.SetActive(true);
				emptyListLabel.text = _app.GetLocalizationManager().T(_currentTab.emptyListLocKey);
			}
			else
			{
				emptyListLabel.gameObject.SetActive(false);
			}
		}
		for (int i = 0; i < missions.Count; i++)
		{
			MissionInstance missionInstance = missions[i];
			string completedMissionProtoIDForVisibility = missionInstance.GetPrototype(protoDB).CompletedMissionProtoIDForVisibility;
			// A mission whose prototype names a prerequisite mission stays hidden until that
			// mission is completed.
			if (!string.IsNullOrEmpty(completedMissionProtoIDForVisibility) && !missionManager.IsMissionCompleted(completedMissionProtoIDForVisibility))
			{
				continue;
			}
			GameObject hubObject = UnityEngine.Object.Instantiate(templateHub.gameObject);
			hubObject.SetActive(true);
			hubObject.transform.parent = missionItems.transform;
			hubObject.transform.localPosition = Vector3.zero;
			hubObject.transform.localScale = Vector3.one;
			MissionsItemHub itemHub = hubObject.GetComponent<MissionsItemHub>();
			itemHub.Setup(_app, missionInstance.ProtoID, false);
			_hubs.Add(itemHub);
		}
		HashSet<string> completedMissions = missionManager.CompletedMissions;
		// The daily tab also lists completed daily missions whose prototype has IsEnabled of 1 or
		// more; they are set up in the completed state, and only after the active ones.
		if (_currentTab.tabType == MissionTabType.DailyMissions)
		{
			foreach (string completedProtoID in completedMissions)
			{
				MissionPrototype prototype = protoDB.GetPrototype<MissionPrototype>(completedProtoID);
				if (!(prototype.Category != category) && prototype.IsEnabled >= 1)
				{
					GameObject completedHubObject = UnityEngine.Object.Instantiate(templateHub.gameObject);
					completedHubObject.SetActive(true);
					completedHubObject.transform.parent = missionItems.transform;
					completedHubObject.transform.localPosition = Vector3.zero;
					completedHubObject.transform.localScale = Vector3.one;
					MissionsItemHub completedItemHub = completedHubObject.GetComponent<MissionsItemHub>();
					completedItemHub.Setup(_app, completedProtoID, true);
					_hubs.Add(completedItemHub);
				}
			}
		}
		// Switches the grid to MissionItemSort, then lays it out and resets the scroll so the list
		// starts at the top.
		missionItems.sorting = UIGrid.Sorting.Custom;
		missionItems.onCustomSort = MissionItemSort;
		missionItems.Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Incomplete items come before complete ones. Then higher tier comes first: x of tier 2
	/// against y of tier 1 gives 1 - 2 = -1, so x leads. Then the fuller progress bar comes first,
	/// and on equal progress the lower SortOrder. A missing hub or bar compares as equal.
	/// </summary>
	public static int MissionItemSort(Transform x, Transform y)
	{
		MissionsItemHub xHub = x.gameObject.GetComponent<MissionsItemHub>();
		MissionsItemHub yHub = y.gameObject.GetComponent<MissionsItemHub>();
		if (xHub != null && yHub != null)
		{
			if (xHub.IsComplete == yHub.IsComplete)
			{
				if (xHub.Tier == yHub.Tier)
				{
					UIProgressBar xProgressBar = x.gameObject.GetComponentInChildren<UIProgressBar>();
					UIProgressBar yProgressBar = y.gameObject.GetComponentInChildren<UIProgressBar>();
					if (xProgressBar != null && yProgressBar != null)
					{
						if (xProgressBar.value == yProgressBar.value)
						{
							return xHub.SortOrder - yHub.SortOrder;
						}
						return (!(xProgressBar.value > yProgressBar.value)) ? 1 : (-1);
					}
					return 0;
				}
				return yHub.Tier - xHub.Tier;
			}
			return (!xHub.IsComplete) ? (-1) : 1;
		}
		return 0;
	}

	/// <summary>
	/// Repeats the scroll reset that DrawItems did, after waiting for the end of the current frame
	/// and then one more frame.
	/// </summary>
	private IEnumerator RepositionAfterOneFrame()
	{
		yield return new WaitForEndOfFrame();
		yield return null;
		scrollView.ResetPosition();
	}

	public override void OnBack()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.HideMissionsEventName));
	}

	/// <summary>
	/// Opens the achievements UI once signed in. Otherwise it starts a single fresh platform
	/// sign-in, and the flag blocks repeat requests.
	/// </summary>
	public void OnAndroidAchivementsButtonClicked()
	{
		if (Social.localUser.authenticated)
		{
			RalveRen.Instance.GetAndroidAchievementManager().ShowAchievementUI();
		}
		else if (!_performingSocialAuth)
		{
			_performingSocialAuth = true;
			_app.GetNetworkManager().ReTriggerFreshPlatformSocialAuth(ResolveCallback);
		}
	}

	/// <summary>
	/// Relaunches only when sign-in succeeded, there is no account conflict and the screen is still
	/// entered.
	/// </summary>
	private void ResolveCallback(bool success, AlvitiaHTTPCode code, Json.Value response)
	{
		_performingSocialAuth = false;
		if (!NetworkManager.IsInAccountConflict && success && _app != null)
		{
			_app.Relaunch();
		}
	}

	/// <summary>
	/// Always returns false. An update event reselects the current tab by name, which redraws its
	/// items. The collected event must carry a MissionPrototype and the timer event a long, because
	/// both are cast directly.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(SelectTabEventName))
		{
			SelectTab(evt.GetData() as string);
		}
		else if (evt.GetName().Equals(MissionsUC.UpdateMissionsEventName))
		{
			SelectTab(_currentTab.tabType.ToString());
		}
		else if (evt.GetName().Equals(MissionsUC.DailyMissionCollectedName))
		{
			MissionPrototype proto = (MissionPrototype)evt.GetData();
			TryDisplayDailyMissionTierPopup(proto);
		}
		else if (evt.GetName().Equals(MissionsUC.DailyMissionTimerEventName))
		{
			UpdateTimeLeft((long)evt.GetData());
		}
		return false;
	}

	/// <summary>
	/// The rollover popup appears only for a daily mission whose tier is now completed and only
	/// while daily missions remain.
	/// </summary>
	private void TryDisplayDailyMissionTierPopup(MissionPrototype proto)
	{
		MissionManager missionManager = _app.GetProfile().MissionManager;
		string dailyCategory = null;
		_typesToCategory.TryGetValue(MissionTabType.DailyMissions, out dailyCategory);
		if (!(proto.Category != dailyCategory) && missionManager.IsMissionTierCompleted(proto.Tier))
		{
			List<MissionInstance> missions = _app.GetMissionsController().GetMissions(dailyCategory);
			if (missions.Count > 0)
			{
				LocalizationManager localizationManager = _app.GetLocalizationManager();
				Helpers.QueueBasicPopup(localizationManager.T("tf_legendary_missions_rollover_title"), localizationManager.T("tf_legendary_missions_rollover_desc"), localizationManager.T("tf_okay"));
			}
		}
	}

	/// <summary>
	/// A negative value, the default, means the time is read from the missions controller; any
	/// value from the timer event, including 0, is shown as given.
	/// </summary>
	private void UpdateTimeLeft(long timeLeft = -1L)
	{
		if (timeLeft < 0)
		{
			timeLeft = _app.GetMissionsController().GetDailyMissionTimeLeft();
		}
		dailyTimeLeftLabel.text = _app.GetLocalizationManager().T("tf_missions_daily_time_left_pattern", "time", Helpers.PrettyPrintTimeString(timeLeft));
	}

	/// <summary>
	/// Outside the story tab the story-mission tutorial step fires; on the story tab the collect
	/// step fires.
	/// </summary>
	private void TriggerBaneFTUE()
	{
		if (_currentTab.tabType != MissionTabType.StoryMissions)
		{
			_app.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraBaneStoryMission);
		}
		else
		{
			_app.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraBaneCollect);
		}
	}

	public void InformationButtonClicked()
	{
		LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
		Helpers.QueueBasicPopup(localizationManager.T("tf_legendary_missions_info_title"), localizationManager.T("tf_legendary_missions_info_desc"), localizationManager.T("tf_okay"));
	}
}
