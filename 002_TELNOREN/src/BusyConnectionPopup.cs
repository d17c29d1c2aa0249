/*
 * Busy overlay that spawns a spinner under its own panel and fades the scrim and spinner in after
 * a one-second delay. It listens for the poor-network event to show a connection error; the
 * listener added in Start is removed in OnDestroy.
 */
using UnityEngine;

public class BusyConnectionPopup : UIElement, IEventListener
{
    public static readonly string UIKey = "general.busyConnectionPopup";
    public UISprite scrim;
    public UIWidget spinnerLocation;
    public GameObject spinnerPrefab;
    public UIWidget connectionErrorContainer;

    private bool _poorConnection;

    protected void Start()
    {
        var spinner = (GameObject)Instantiate(spinnerPrefab);

        var spinnerTransform = spinner.transform;
        spinnerTransform.parent = spinnerLocation.transform;
        spinnerTransform.localPosition = Vector3.zero;
        spinnerTransform.localScale = Vector3.one;

        var thisPanel = this.gameObject.GetComponent<UIPanel>();
        var spinnerPanel = spinner.GetComponent<UIPanel>();
        // Puts the spinner panel one depth above this popup's panel so it draws on top.
        spinnerPanel.depth = thisPanel.depth + 1;

        // Keeps the scrim's authored alpha so the tween can bring it back there after it is
        // zeroed.
        var targetAlpha = scrim.alpha;
        scrim.alpha = 0;
        spinnerPanel.alpha = 0;

        TweenAlpha.Begin(scrim.gameObject, .22f, targetAlpha, 0).delay = 1f; // and back to current level again
        TweenAlpha.Begin(spinner, .22f, 1f, 0).delay = 1f;

        _poorConnection = false;

        var app = RalveRen.Instance;

        if (app != null)
        {
            app.GetEventManager().AddListener(this, NetworkManager.PoorNetworkConditionEventName);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        var app = RalveRen.Instance;
        if(app != null)
        {
            app.GetEventManager().DetachListener(this, NetworkManager.PoorNetworkConditionEventName);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        var evtName = evt.GetName();

        if(evtName == NetworkManager.PoorNetworkConditionEventName)
        {
            ShowNetworkConnectionError();
        }

        // Returns false for every event, including the one it handles.
        return false;
    }

    private void ShowNetworkConnectionError()
    {
        // The flag turns repeated poor-network events into no-ops, so the error fades in at most
        // once per popup.
        if(!_poorConnection)
        {
            _poorConnection = true;
            TweenAlpha.Begin(connectionErrorContainer.gameObject, .14f, 1f);
        }
    }
}
