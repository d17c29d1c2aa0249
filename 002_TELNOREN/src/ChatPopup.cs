using UnityEngine;

/// <summary>
/// Chat is a Popup-style element containing only the ChatHub. Any necessary behavior should be handled in the ChatHub.
/// </summary>
public class ChatPopup : UIElement
{
    public static readonly string UIKey = "chat.popup";

    [SerializeField]
    private ChatHub chatHub = null;

    private RalveRen _app = null;
    private FloatersUIController _floaters;

    public static void Show(string groupID)
    {
        RalveRen app = RalveRen.Instance;
        app.GetTrackingManager().TrackUINavigationEntered("game", "chat");
        // OnEnter reads the group from a "groupID" field of its param, matching the query name
        // used here.
        app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}" + "&groupID={3}", new object[] { ChatPopup.UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.StorePopupLayer, groupID }));
    }

    public override void OnBack()
    {
        if (_app != null)
        {
            // Goes back one step past this popup with a destructive rollback; ChatHub also calls
            // this when the chat service reports it is down.
            _app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", ChatPopup.UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
        }
    }

    protected override void OnEnter(int direction, object param)
    {
        _app = RalveRen.Instance;

        Json.Value json = param as Json.Value;
        string groupID = json["groupID"].AsString;
        chatHub.Setup(_app, groupID, OnBack);

        // Hide floaters while the chat is open.
        _floaters = FindObjectOfType<FloatersUIController>();
        if (_floaters != null)
        {
            _floaters.HideAll();
        }
    }

    protected override void OnExit(int direction)
    {
        // Floaters are restored before the hub is torn down; _floaters is null when none were
        // found on entry.
        if (_floaters != null)
        {
            _floaters.ShowAll();
        }

        chatHub.Teardown();
    }
}
