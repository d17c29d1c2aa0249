using UnityEngine;
using Json;

public class AllianceHub : BaseAllianceHUB
{
	public static readonly string UIKey = "watchtower.alliance";

	[SerializeField]
	private UIButton allianceTab;
	[SerializeField]
	private UIButton membersTab;
	[SerializeField]
	private UIButton requestsTab;
	[SerializeField]
	private BadgeBehaviour requestBadge;
	[SerializeField]
	private MonoBehaviour tabParent;
	[SerializeField]
	private ChatTickerHub chatTickerHub;

	/// <summary>
	/// The first event carries the user data when the screen opens. The second carries the raw
	/// memberList from the hub info reply.
	/// </summary>
	public static readonly string AllianceHubOpenedEvent = "AllianceHubOpenedEvent";
	public static readonly string AllianceHubInfoEvent = "AllianceHubInfoEvent";

	private AllianceUserData _allianceUserData;

	/// <summary>
	/// Holds the param given to OnEnter. SelectTab writes the chosen tab into it as "tabType".
	/// </summary>
	private Value _args;

	public static void Show(AllianceTabType tab)
	{
		RalveRen app = RalveRen.Instance;

		app.GetTrackingManager().TrackUINavigationEntered("game", "alliance");

		// The tab travels as its enum name, for example tabType=Members, together with the key,
		// transition and layer.
		app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&tabType={3}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.StorePopupLayer, tab.ToString()));
	}

	public override void OnBack()
	{
		// Does nothing while _app is unset.
		if (_app != null)
		{
			_app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
		}
	}

	protected override  void OnEnter(int direction, object param)
	{
		_args = param as Value;

		_app = RalveRen.Instance;
		// The tab setup methods read _allianceUserData, so it is filled before base.OnEnter runs.
		_allianceUserData = _app.GetAllianceController().GetAllianceCacheProfile().UserData;
		
		base.OnEnter(direction, param);

		// The reply is not returned here. It arrives as an OnGetAllianceHubInfo event, which is
		// subscribed two lines below.
		_app.GetAllianceController().GetAllianceHubInfo();
		requestBadge.Setup(null);

		_app.GetEventManager().AddListener(this, AllianceController.OnGetAllianceHubInfo);

		_app.GetEventManager().TriggerEvent(new ObjectEvent(AllianceHubOpenedEvent, _allianceUserData));
	}

	public override bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if (name.Equals(AllianceController.OnGetAllianceHubInfo))
		{
			Value results = (Value) evt.GetData();
			
			OnGetAllianceHubInfo(results);
		}
		
		// The base handler still sees every event, including the one handled above.
		return base.HandleEvent(evt);
	}
	
	private void OnGetAllianceHubInfo(Value result)
	{
		// Only members allowed to accept membership see the requests tab. The count event is sent
		// only when numRequests is an integer, so the tab can show without any count event.
		bool canAcceptMembership = result["canAcceptMembership"].AsBoolean;
		if(canAcceptMembership)
		{
			//member requests
			requestsTab.gameObject.SetActive(true);
			int numRequests = 0;
			if(result["numRequests"].IsInt)
			{
				numRequests = result["numRequests"].AsInt;
				_app.GetEventManager().TriggerEvent(new ObjectEvent("UpdateAllianceRequestValue", numRequests));
			}
		}
		else
		{
			requestsTab.gameObject.SetActive(false);
		}

		chatTickerHub.Setup(_app, ChatConstants.AllianceChatGroup);

		_app.GetEventManager().TriggerEvent(new ObjectEvent(AllianceHubInfoEvent, result["memberList"]));
	}

	protected override void OnExit(int direction)
	{
		// Guards against exit without a prior enter, or with the event manager already gone.
		if (_app != null && _app.GetEventManager() != null)
		{
			_app.GetEventManager().DetachListener(this, AllianceController.OnGetAllianceHubInfo);
		}

		_allianceUserData = null;

		requestBadge.Teardown();
		base.OnExit(direction);
		chatTickerHub.Teardown();
	}

	private void SetupAlliance()
	{
		// Selecting the tab that is already current does nothing, so the prefab is not reloaded.
		if (_currentTab != AllianceTabType.Alliance)
		{
			TeardownCurrentTab();
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceInfoUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<BaseAllianceHUB.AllianceViewElement>(prefab, tabParent, false);
			//offset the depth by the parent's depth
			int depth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			// With the parent at depth 10, the sub-view's widgets are offset into the range 11 to
			// 1010.
			UILayer.OffsetDepth(_currentUI.gameObject, depth + 1, depth + 1000);

			_currentTab = AllianceTabType.Alliance;
			// The tab is recorded before Setup, and Setup gets the user data converted to JSON.
			_currentUI.Setup(_allianceUserData.ConvertToJson(), _app);
		}
	}

	private void SetupMembers()
	{
		if (_currentTab != AllianceTabType.Members)
		{
			TeardownCurrentTab();
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceMemberUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<BaseAllianceHUB.AllianceViewElement>(prefab, tabParent, false);
			//offset the depth by the parent's depth
			int depth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			UILayer.OffsetDepth(_currentUI.gameObject, depth + 1, depth + 1000);

			_currentTab = AllianceTabType.Members;
			_currentUI.Setup(_allianceUserData.ConvertToJson(), _app);
		}
	}

	private void SetupRequests()
	{
		if (_currentTab != AllianceTabType.Requests)
		{
			TeardownCurrentTab();
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceRequestUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<BaseAllianceHUB.AllianceViewElement>(prefab, tabParent, false);
			//offset the depth by the parent's depth
			int depth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			UILayer.OffsetDepth(_currentUI.gameObject, depth + 1, depth + 1000);

			_currentTab = AllianceTabType.Requests;
			_currentUI.Setup(_allianceUserData.ConvertToJson(), _app);
		}
	}

	public override void SelectTab(object tabName)
	{
		// tabName must be a boxed AllianceTabType; the unboxing casts here and below throw for any
		// other type.
		if (_args != null)
			_args["tabType"] = Json.Factory.CreateString(((AllianceTabType)tabName).ToString());

		AllianceTabType tabType = (AllianceTabType)tabName;
		// Tab values without a case build nothing, but the buttons below are still updated.
		switch(tabType)
		{
		case AllianceTabType.Alliance:
			SetupAlliance();
			break;
			
		case AllianceTabType.Members:
			SetupMembers();
			break;
			
		case AllianceTabType.Requests:
			SetupRequests();
			break;
		}
		
		// The selected tab's button is disabled and given the selected sprite, so it cannot be
		// clicked again. All other tab buttons are re-enabled.
		foreach (AllianceTab tab in tabs)
		{
			if (tab.tabType != tabType)
			{
				tab.button.isClickEnabled = true;
				tab.button.SetSpriteName("tab_unselected");
			}
			else
			{
				tab.button.isClickEnabled = false;
				tab.button.SetSpriteName("tab_selected");
			}
		}
	}

	public void OpenChat()
	{
		ChatPopup.Show(ChatConstants.AllianceChatGroup);
	}

	public void OpenStore()
	{
		StoreHub.Show(StoreProductType.Social);
	}
}
