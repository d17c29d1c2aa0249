using UnityEngine;
using Json;

public class NotInAllianceHub : BaseAllianceHUB
{
	public UIButton joinTab;
	public UIButton createTab;
	public UIButton rewardsTab;
	public MonoBehaviour tabParent;
	
	public static readonly string UIKey = "watchtower.notInAlliance";
	public static readonly string NotInAllianceHubOpenedEvent = "NotInAllianceHubOpenedEvent";
	public static readonly string UpdateAllianceNameEventName = "UpdateAllianceName";
	public static readonly string UpdateAllianceDescriptionEventName = "UpdateAllianceDescription";
	public static readonly string UpdateAlliancePrivacyEventName = "UpdateAlliancePrivacy";
	public static readonly string UpdateAllianceEmblemEventName = "UpdateAllianceEmblem";
	
	/// <summary>
	/// This is the screen parameter read as a JSON value, or null if it has another type. SelectTab
	/// writes the chosen tab back into it.
	/// </summary>
	private Json.Value _args;
	
	private AllianceUserData _allianceUserData;
	
	/// <summary>
	/// The draft alliance is built up from the update events and passed to the Create tab.
	/// </summary>
	private AllianceInfoData _currentAllianceData = new AllianceInfoData();
	public AllianceInfoData CurrentAllianceData 
	{
		set {_currentAllianceData = value;}
		get {return _currentAllianceData;}
	}
	
	public static void Show(BaseAllianceHUB.AllianceTabType tab)
	{
		RalveRen app = RalveRen.Instance;
		app.GetTrackingManager().TrackUINavigationEntered("game", "notInAlliance");
		// The tab is passed by enum name in the tabType query parameter. The fade-through-black
		// transition and the default screen layer are also encoded in the URL.
		app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&tabType={3}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.DefaultScreenLayer, tab.ToString()));
	}
	
	public override void OnBack()
	{
		if(_app != null)
		{
			AllianceJoinController allianceJoinController = _app.GetAllianceJoinController();
			if(allianceJoinController != null)
				allianceJoinController.ClearSearchData();
			// Clears any join search, then goes back one screen with a destructive rollback.
			_app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
		}
	}
	
	protected override void OnEnter(int direction, object param) 
	{
		// A fresh draft on each entry stops fields from an earlier visit from carrying over.
		_currentAllianceData = new AllianceInfoData();
		_app = RalveRen.Instance;
		_args = param as Json.Value;
		
		_allianceUserData = _app.GetAllianceController().GetAllianceCacheProfile().UserData;
		_app.GetEventManager().QueueEvent
		(
			new ObjectEvent(NotInAllianceHubOpenedEvent, _allianceUserData)
		);
		
		base.OnEnter(direction, param);
		
		_app.GetEventManager().AddListener(this, UpdateAllianceNameEventName);
		_app.GetEventManager().AddListener(this, UpdateAllianceDescriptionEventName);
		_app.GetEventManager().AddListener(this, UpdateAlliancePrivacyEventName);
		_app.GetEventManager().AddListener(this, UpdateAllianceEmblemEventName);
	}
	
	protected override void OnExit(int direction)
	{
		base.OnExit(direction);
		// From here the draft is null. SetupCreate checks for this before setting up the Create
		// tab.
		_currentAllianceData = null;
		
		_app.GetEventManager().DetachListener(this, UpdateAllianceNameEventName);
		_app.GetEventManager().DetachListener(this, UpdateAllianceDescriptionEventName);
		_app.GetEventManager().DetachListener(this, UpdateAlliancePrivacyEventName);
		_app.GetEventManager().DetachListener(this, UpdateAllianceEmblemEventName);
	}
	
	public override bool HandleEvent(IEvent evt)
	{
		// The base handler runs first. SelectTabEventName comes from the base class.
		base.HandleEvent(evt);
		string evtName = evt.GetName();
		if(evtName.Equals(SelectTabEventName))
		{
			SelectTab(evt.GetData());
		}
		else if(evtName.Equals(UpdateAllianceNameEventName))
		{
			// Name and description are read with as, so non-string data stores null.
			string name = evt.GetData() as string;
			_currentAllianceData.name = name;
		}
		else if(evtName.Equals(UpdateAllianceDescriptionEventName))
		{
			string description = evt.GetData() as string;
			_currentAllianceData.description = description;
		}
		else if(evtName.Equals(UpdateAlliancePrivacyEventName))
		{
			// Privacy and emblem use direct casts, so data of any other type throws
			// InvalidCastException.
			bool isPrivate = (bool)evt.GetData();
			_currentAllianceData.isPrivate = isPrivate;
		}
		else if(evtName.Equals(UpdateAllianceEmblemEventName))
		{
			AllianceEmblemData emblem = (AllianceEmblemData)evt.GetData();
			_currentAllianceData.emblem = emblem;
		}
		return false;
	}
	
	private void SetupJoin()
	{
		// The Join tab is recorded in _currentTab as Requests, and this check compares against
		// that same value. Selecting Join while it is already shown therefore does not rebuild it.
		if (_currentTab != AllianceTabType.Requests)
		{
			TeardownCurrentTab();
			
			// The prefab is loaded by path from Resources and instantiated under tabParent,
			// replacing the torn-down tab.
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceJoinUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<AllianceViewElement>(prefab, tabParent, false);
			int baseDepth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			
			// The Join tab is set up from the cached user data converted to JSON.
			_currentUI.Setup(_allianceUserData.ConvertToJson(), _app);
			// The tab's widget depths are moved into the band from baseDepth + 1 to baseDepth +
			// 1000. Example: with a parent depth of 10, the band is 11 to 1010.
			UILayer.OffsetDepth(_currentUI.gameObject, baseDepth + 1, baseDepth + 1000);
			_currentTab = AllianceTabType.Requests;
		}
	}
	
	private void SetupCreate()
	{
		// The Create tab is recorded as Members, and its guard uses that same value.
		if (_currentTab != AllianceTabType.Members)
		{
			TeardownCurrentTab();
			
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceCreateUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<AllianceViewElement>(prefab, tabParent, false);
			int baseDepth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			UILayer.OffsetDepth(_currentUI.gameObject, baseDepth + 1, baseDepth + 1000);
	
			_currentTab = AllianceTabType.Members;
			
			// The draft is only passed in when it exists. After OnExit it is null, and the Create
			// UI is left without Setup.
			if(_currentAllianceData != null)
				_currentUI.Setup(_currentAllianceData.ConvertToJson(), _app);
		}
	}
	
	private void SetupStore()
	{
		// The Store tab gets no Setup call here, unlike Join and Create.
		if (_currentTab != AllianceTabType.Store)
		{
			TeardownCurrentTab();
			
			GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceStoreUI");
			_currentUI = FrameworkUIHelpers.InstantiateUIPrefab<AllianceViewElement>(prefab, tabParent, false);
			int baseDepth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
			UILayer.OffsetDepth(_currentUI.gameObject, baseDepth + 1, baseDepth + 1000);
			
			_currentTab = AllianceTabType.Store;
		}
	}
	
	public override void SelectTab(object tabName)
	{
		// tabName is unboxed as an int, so the event data must hold the tab's integer value.
		AllianceTabType tabType = (AllianceTabType)((int)tabName);
		if (_args != null)
			_args["tabType"] = Factory.CreateString(((AllianceTabType)((int)tabName)).ToString());
		
		// Tab types other than Join, Create and Store change no content, but the buttons below are
		// still updated.
		switch(tabType)
		{
		case AllianceTabType.Join:
			SetupJoin();
			break;
		case AllianceTabType.Create:
			SetupCreate();
			break;
		case AllianceTabType.Store:
			SetupStore();
			break;
		}
		
		// The selected tab's button is disabled and shows the selected sprite, so it cannot be
		// clicked again. Every other tab's button is enabled.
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
	
}
