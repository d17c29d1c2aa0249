/*
 * Alliance mission screen with two tabs: Missions and Leaderboard. Each tab's content is a prefab
 * built under tabParent. The static Show call navigates here through a UI URL that carries the
 * starting tab. On entry, the screen caches the alliance user data, listens for a tab-init event
 * and then announces that it opened. Tab selection rebuilds the content only when the tab actually
 * changes, and updates every tab button's sprite and clickability.
 */
using UnityEngine;

public class AllianceMissionHub : BaseAllianceHUB
{
    public static readonly string UIKey = "watchtower.alliance.mission";
    public static readonly string AllianceMissionHubOpenedEvent = "AllianceMissionHubOpenedEvent";

    /// <param name="tab">Alliance tab to select</param>
    public static void Show(AllianceTabType tab)
    {
        RalveRen app = RalveRen.Instance;
        app.GetTrackingManager().TrackUINavigationEntered("game", "alliance");
        app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&tabType={3}",
                                                    UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.StorePopupLayer, tab.ToString()));
    }

    [SerializeField] private UIButton missionsTab;
    [SerializeField] private UIButton leaderboardTab;
    [SerializeField] private MonoBehaviour tabParent;
    [SerializeField] private ChatTickerHub chatTickerHub;
    private AllianceUserData _allianceUserData;
    private Json.Value _args = null;

    public override string GetTopBarName()
    {
    return "tf_alliance_mission_topbar_title";
    }

    /// <summary>
    /// Returns one step back with a destructive rollback. Before OnEnter sets _app, the button does
    /// nothing.
    /// </summary>
    public override void OnBack()
    {
        if (_app == null)
        {
            return;
        }

        _app.GetURLHandler().HandleURL(string.Format(
                "ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
                UIKey,
                UITransitionManager.Transition.FadeOutInViaBlack));
    }

    /// <summary>
    /// If param is not a Json.Value, _args is null and SelectTab then skips writing the tab back.
    /// The listener is added before base.OnEnter runs. The opened event fires only after base
    /// setup, with the cached alliance user data attached.
    /// </summary>
    protected override void OnEnter(int direction, object param = null)
    {
        _args = param as Json.Value;
        _app = RalveRen.Instance;
        _allianceUserData = _app.GetAllianceController().GetAllianceCacheProfile().UserData;

        _app.GetEventManager().AddListener(this, "AllianceMissionTabInitEvent");

        base.OnEnter(direction, param);

        _app.GetEventManager().TriggerEvent(new ObjectEvent(AllianceMissionHubOpenedEvent, _allianceUserData));
    }

    /// <summary>
    /// The listener is detached before base exit, and the chat ticker is torn down after it.
    /// </summary>
    protected override void OnExit(int direction)
    {
        RalveRen.Instance.GetEventManager().DetachListener(this, "AllianceMissionTabInitEvent");

        base.OnExit(direction);
        chatTickerHub.Teardown();
    }

    /// <summary>
    /// The chat ticker is set up for the alliance chat group each time the tab-init event arrives.
    /// Every event, this one included, is still passed on to the base handler.
    /// </summary>
    public override bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if (name.Equals("AllianceMissionTabInitEvent"))
        {
            chatTickerHub.Setup(RalveRen.Instance, ChatConstants.AllianceChatGroup);
        }
        return base.HandleEvent(evt);
    }

    /// <summary>
    /// Does nothing if Missions is already the current tab. _currentTab is set before the new
    /// element's Setup, which receives the cached user data as JSON. The depth offset places the
    /// tab between 1 and 1000 above tabParent's depth.
    /// </summary>
    private void SetupMissionTab()
    {
        if (_currentTab != AllianceTabType.Missions)
        {
            TeardownCurrentTab();

            GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceMissionsTabUI");
            _currentUI = FrameworkUIHelpers.InstantiateUIPrefab<AllianceViewElement>(prefab, tabParent);

            int MonoGridWidgetDepth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
            UILayer.OffsetDepth(_currentUI.gameObject, MonoGridWidgetDepth + 1, MonoGridWidgetDepth + 1000);

            _currentTab = AllianceTabType.Missions;
            _currentUI.Setup(_allianceUserData.ConvertToJson(), _app);

        }
    }

    private void SetupLeaderboard()
    {
        if (_currentTab != AllianceTabType.Leaderboard)
        {
            TeardownCurrentTab();
            GameObject prefab = Resources.Load<GameObject>(prefabsUIPath + "AllianceLeaderboardTabUI");
            _currentUI = FrameworkUIHelpers.InstantiateUIPrefab<AllianceViewElement>(prefab, tabParent);

            int MonoGridWidgetDepth = FrameworkUIHelpers.GetWidgetDepth(tabParent.gameObject.transform);
            UILayer.OffsetDepth(_currentUI.gameObject, MonoGridWidgetDepth + 1, MonoGridWidgetDepth + 1000);

            _currentTab = AllianceTabType.Leaderboard;
            _currentUI.Setup(_allianceUserData.ConvertToJson(), _app);
        }
    }

    /// <summary>
    /// tabName must be an AllianceTabType, or the casts throw. The stored navigation arguments get
    /// the new tabType. For a tab type missing from the switch, the content stays as it was, but
    /// the button states still update.
    /// </summary>
    public override void SelectTab(object tabName)
    {
        if(_args != null)
        {
            _args["tabType"] = Json.Factory.CreateString(((AllianceTabType)tabName).ToString());
        }
        AllianceTabType tab = (AllianceTabType)tabName;
        switch (tab)
        {
            case AllianceTabType.Missions:
                SetupMissionTab();
                break;
            case AllianceTabType.Leaderboard:
                SetupLeaderboard();
                break;
        }

        // The selected tab's button is disabled and shown as selected. Every other button is
        // enabled and shown as unselected, so clicking the current tab again does nothing.
        for (int i = 0; i < tabs.Length; ++i)
        {
            AllianceTab current = tabs[i];
            if (current.tabType != tab)
            {
                current.button.isClickEnabled = true;
                current.button.SetSpriteName("tab_unselected");
            }
            else
            {
                current.button.isClickEnabled = false;
                current.button.SetSpriteName("tab_selected");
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
