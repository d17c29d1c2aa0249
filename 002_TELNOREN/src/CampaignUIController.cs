/*
 * Drives a horizontally paged campaign picker: each visible campaign gets one CampaignInfoFragment
 * in a grid, and the grid slides by one cell width per page. OnEnter builds the fragments, focuses
 * a starting page and checks for a live event. OnExit tears them down. Paging can come from the
 * arrow buttons, from horizontal drags on a fragment or from the live-event banner, and each of
 * these ends in ScrollToCampaign. Update polls the live-event fragment every frame, so the
 * countdown and banner stay current until the event closes. A chosen map is passed out through the
 * params callback, which Show sets to switch to the map room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Callback signature used to hand a chosen map back to whoever opened the picker.
/// </summary>
public delegate void OnMapSelectedDelegate(MapPrototype map);

public class CampaignUIController : BaseRoomUIController
{
    // UI Controls
    public UIButton            prevCampaignButton;
    /// <summary>
    /// Both arrow buttons are shown or hidden by page position, and are disabled together while a
    /// scroll tween runs.
    /// </summary>
    public UIButton            nextCampaignButton;
    /// <summary>
    /// Banner for the live event that closes soonest; it is shown only when such an event exists.
    /// </summary>
    public UIWidget            currentLiveEventContainer;
    public UILabel             currentLiveEventTimeRemaining;
    public UIGrid              infoGrid;

    /// <summary>
    /// Resources path that SetupAvailableCompaigns loads once per entry and instantiates for every
    /// visible campaign.
    /// </summary>
    public string              campaignInfoFragmentPrefabName;

    private RalveRen             _app;
    private CampaignUIControllerParams  _params;

    /// <summary>
    /// Fragments in grid order; grid slot i sits at x = -i * cellWidth, so every index field below
    /// refers to this list.
    /// </summary>
    private List<CampaignInfoFragment> _infos          = new List<CampaignInfoFragment>();
    /// <summary>
    /// Index of the focused fragment, or -1 for none. ScrollToCampaign uses it to unfocus the old
    /// page before focusing the new one.
    /// </summary>
    private int                _selectedCampaign       = 0;
    /// <summary>
    /// Index into _infos of the live event the banner shows, or -1 when there is none, which also
    /// makes Update skip all polling.
    /// </summary>
    private int                _activeLiveEventCampaign= -1;
    /// <summary>
    /// Last whole-second countdown written to the label, so the label text is only rebuilt when the
    /// second changes.
    /// </summary>
    private long               _prevLiveEventTime      = 0;

    #region RoomUIController methods

    public static readonly string UIKey = "map.campaign";

    /// <summary>
    /// Does nothing if the terminal room is already active. Otherwise it opens this UI with GoToMap
    /// as the selection callback and an optional campaign to start on.
    /// </summary>
    public static void Show(bool zoom = true, string campaignId = null)
    {
        WatchtowerState ws = GetWatchtowerState();
        if (ws.GetActiveRoomName() == MapTerminalWatchtowerRoom.RoomName)
        {
            return;
        }

        CampaignUIControllerParams param = new CampaignUIControllerParams();
        param.onMapSelected = GoToMap;
        param.campaignToFocusOn = campaignId;
        ws.GoToUI(UIKey, param);
    }

    /// <summary>
    /// Selection callback installed by Show; it leaves the picker for the map room and opens the
    /// chosen map's prototype.
    /// </summary>
    private static void GoToMap(MapPrototype map)
    {
        WatchtowerState ws = GetWatchtowerState();

        MapWatchtowerRoomParams param = new MapWatchtowerRoomParams();
        param.mapProtoId = map.ProtoID;

        ws.SwitchToRoom(MapWatchtowerRoom.RoomName, param);
    }

    protected override void OnEnter(int direction, object param)
    {
        // Setting the room first ties this UI to the terminal room, which is the room Show checks
        // for.
        SetRoom(MapTerminalWatchtowerRoom.RoomName);

        _app    = RalveRen.Instance;
        _params = param as CampaignUIControllerParams;

        // Fragments must exist before the focus lookup below, because FindIndex searches _infos.
        SetupAvailableCompaigns();

        // The fragment list was just rebuilt, so the old index must not be unfocused; -1 makes
        // ScrollToCampaign skip that step.
        _selectedCampaign = -1;

        int startingIdx = 0;
        if (_params != null && !string.IsNullOrEmpty(_params.mapToFocusOn))
        {
            startingIdx = _infos.FindIndex(x => x.CampaignProto.ProtoID == _params.mapToFocusOn);
        }
        else if (_params != null && !string.IsNullOrEmpty(_params.campaignToFocusOn))
        {
            startingIdx = _infos.FindIndex(x => x.CampaignProto.ProtoID == _params.campaignToFocusOn);
        }

        // Forced, so the grid snaps straight to the starting page with no tween and the buttons
        // are enabled at once.
        ScrollToCampaign(startingIdx, true);

        // Not a reload, so the banner is only shown or hidden, with no fade.
        RefreshLiveEvent(false);
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);

        _params = null;

        _infos.ForEach(x => x.Teardown());
        _infos.Clear();
        _infos  = null;
        _app    = null;

        // Disabling the component stops Unity from calling Update, which would otherwise index the
        // nulled _infos list.
        enabled = false;
    }

    /// <summary>
    /// Builds the grid from every available campaign the manager reports as visible, so a hidden
    /// campaign takes no slot and shifts the later indexes down.
    /// </summary>
    private void SetupAvailableCompaigns()
    {
        CampaignManager manager = _app.GetCampaignManager();
        List<CampaignPrototype> protos  = manager.AvailableCampaigns;
        Transform gridTransform         = infoGrid.transform;

        UnityEngine.Object prefab = Resources.Load(campaignInfoFragmentPrefabName);

        for (int i = 0, count = protos.Count; i < count; ++i)
        {
            CampaignPrototype campaignProto = protos[i];

            if (!manager.IsCampaignVisible(campaignProto))
            {
                continue;
            }

            GameObject go   = Instantiate(prefab) as GameObject;
            Transform tf    = go.transform;

            // Parenting under the grid and then resetting position, scale and rotation makes each
            // copy take the grid's space before Reposition lays it out.
            tf.parent       = gridTransform;
            tf.localPosition= Vector3.zero;
            tf.localScale   = Vector3.one;
            tf.localRotation= Quaternion.identity;

            CampaignInfoFragment fragment   = go.GetComponent<CampaignInfoFragment>();

            UIEventListener listener        = go.GetComponent<UIEventListener>();
            if (listener != null)
            {
                // Drag-end on any fragment pages the grid; see OnDrag.
                listener.onDragEnd += OnDrag;
            }

            // The fragment reports map clicks back through OnMapClicked, which forwards them to
            // the params callback.
            fragment.Setup(_app, campaignProto, OnMapClicked);

            _infos.Add(fragment);
        }

        // Forces an immediate layout so cell positions exist before the first ScrollToCampaign.
        infoGrid.repositionNow = true;
        infoGrid.Reposition();
    }

    /// <summary>
    /// Moves the grid so page index is in view. Without force, a repeat of the current index does
    /// nothing. Example: index 2 with cellWidth 300 places the grid at x = -600.
    /// </summary>
    private void ScrollToCampaign(int index, bool force = false)
    {
        if (force || _selectedCampaign != index)
        {
            if (_selectedCampaign != -1)
            {
                _infos[_selectedCampaign].OnCampaignUnfocused();
            }

            _selectedCampaign = index;

            if (_selectedCampaign != -1)
            {
                _infos[_selectedCampaign].OnCampaignFocused();
            }

            Vector3 pos = Vector3.left * infoGrid.cellWidth * _selectedCampaign;

            // A forced move snaps at once. An animated move keeps the buttons disabled for the 0.4
            // s tween and re-enables them in a one-shot finish handler, so clicks or drags can't
            // stack tweens.
            if (force)
            {
                SetScrollButtonsEnabled(true);
                UpdateScrollButtons();

                infoGrid.transform.localPosition = pos;
            }
            else
            {
                SetScrollButtonsEnabled(false);
                UpdateScrollButtons();

                TweenPosition tween     = TweenPosition.Begin(infoGrid.gameObject, 0.4f, pos);
                tween.method            = UITweener.Method.QuadOut;
                EventDelegate.Add(tween.onFinished, () => SetScrollButtonsEnabled(true), true);
            }
        }
    }

    private void SetScrollButtonsEnabled(bool enableButtons)
    {
        prevCampaignButton.isEnabled = enableButtons;
        nextCampaignButton.isEnabled = enableButtons;
    }

    /// <summary>
    /// Hides the previous arrow on the first page and the next arrow on the last page; with a
    /// single campaign both are hidden.
    /// </summary>
    private void UpdateScrollButtons()
    {
        prevCampaignButton.gameObject.SetActive(!(_selectedCampaign == 0));
        nextCampaignButton.gameObject.SetActive(!(_selectedCampaign == _infos.Count - 1));
    }

    public void OnPrevCampaignButtonClick()
    {
        // Clamped at the first page; at index 0 the target equals the current index, so the
        // unforced scroll is a no-op.
        int newIndex = Mathf.Max(0, _selectedCampaign - 1);
        ScrollToCampaign(newIndex);
    }

    public void OnNextCampaignButtonClick()
    {
        int newIndex = Mathf.Min(_infos.Count - 1, _selectedCampaign + 1);
        ScrollToCampaign(newIndex);
    }

    public override void OnBackClicked()
    {
        RalveRen.Instance.GetURLHandler().HandleURL(
            string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack)
        );
    }

    private void OnMapClicked(MapPrototype map)
    {
        if (_params != null)
        {
            _params.onMapSelected.Invoke(map);
        }
    }

    /// <summary>
    /// Turns a horizontal drag into one page step: a leftward drag (negative delta) goes to the
    /// next page and a rightward drag to the previous one.
    /// </summary>
    protected void OnDrag(GameObject go)
    {
        // Pages are changed with the buttons under the controller scheme, so drags are ignored
        // there.
        if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
        {
            return;
        }

        // Movement of 1 pixel or less is not treated as a swipe.
        if (Mathf.Abs(UICamera.currentTouch.delta.x) > 1.0f)
        {
            // Buttons are disabled while a tween runs, so a drag during a scroll is dropped.
            if (prevCampaignButton.isEnabled || nextCampaignButton.isEnabled)
            {
                if (UICamera.currentTouch.delta.x < 0.0f)
                {
                    OnNextCampaignButtonClick();
                }
                else
                {
                    OnPrevCampaignButtonClick();
                }
            }
        }
    }
    #endregion // RoomUIController methods

    #region Live Events

    /// <summary>
    /// Polls only while a live event is tracked. It refreshes the banner when the event is no
    /// longer live or its remaining time goes negative, and otherwise pushes the countdown when the
    /// whole second changes.
    /// </summary>
    protected void Update()
    {
        if (_activeLiveEventCampaign != -1)
        {
            CampaignInfoFragment fragment = _infos[_activeLiveEventCampaign];
            if (!fragment.IsLiveEvent)
            {
                // Live event just ended
                RefreshLiveEvent(true);
            }
            else
            {
                float timeLeft= fragment.LiveEventTimeRemaining;
                // The cast truncates, e.g. 59.7 s becomes 59, so the label changes once per second
                // and not every frame.
                long currTime = (long) timeLeft;

                if (timeLeft < 0.0f)
                {
                    // Old live event already ended, find another one (or none) if one exists
                    RefreshLiveEvent(true);
                }
                else if (_prevLiveEventTime != currTime)
                {
                    _prevLiveEventTime = currTime;
                    UpdateLiveEventTime(currTime);
                }
            }
        }
    }

    /// <summary>
    /// Picks, among the fragments' campaigns, the open live event that closes soonest, and points
    /// _activeLiveEventCampaign at its fragment. With isReload the banner fades over 0.3 s between
    /// shown and hidden; otherwise it is only switched on or off.
    /// </summary>
    private void RefreshLiveEvent(bool isReload)
    {
        bool hasLiveEvent = _activeLiveEventCampaign != -1;

        List<CampaignPrototype> campaigns = _infos.ConvertAll(x => x.CampaignProto);

        List<CampaignPrototype> openLiveEventCampaigns = campaigns.FindAll(x =>
            x.Type == CampaignType.LiveEvent && 
            CampaignPrototype.IsCampaignOpen(x, ServerTime.Now));

        if (openLiveEventCampaigns.Count > 0)
        {
            // Ascending sort on seconds until close, so element 0 is the event ending first.
            openLiveEventCampaigns.Sort((x, y) =>
            {
                long xTimeUntilClose = CampaignPrototype.GetTimeUntilCampaignCloses(x, ServerTime.Now);
                long yTimeUntilClose = CampaignPrototype.GetTimeUntilCampaignCloses(y, ServerTime.Now);
                return (int) (xTimeUntilClose - yTimeUntilClose);
            });
            _activeLiveEventCampaign = _infos.FindIndex(x => x.CampaignProto == openLiveEventCampaigns[0]);
        }
        else
        {
            _activeLiveEventCampaign = -1;
        }

        // hasLiveEvent holds the state before the search, so these two flags tell whether the
        // banner appeared or disappeared.
        bool haveNewLiveEvent = _activeLiveEventCampaign != -1;
        if (isReload)
        {
            currentLiveEventContainer.gameObject.SetActive(haveNewLiveEvent);
            if (hasLiveEvent && !haveNewLiveEvent)
            {
                currentLiveEventContainer.alpha = 1.0f;
                TweenAlpha.Begin(currentLiveEventContainer.gameObject, 0.3f, 0.0f);
            }
            else if (!hasLiveEvent && haveNewLiveEvent)
            {
                currentLiveEventContainer.alpha = 0.0f;
                TweenAlpha.Begin(currentLiveEventContainer.gameObject, 0.3f, 1.0f);
            }
        }
        else
        {
            currentLiveEventContainer.gameObject.SetActive(haveNewLiveEvent);
        }
    }

    /// <summary>
    /// Formats the whole seconds remaining through the localization manager and writes them to the
    /// banner label.
    /// </summary>
    private void UpdateLiveEventTime(long timeRemaining)
    {
        string timeRemainingString = TimeHelpers.FormatTimeRemaining(_app.GetLocalizationManager(), timeRemaining);
        currentLiveEventTimeRemaining.text = timeRemainingString;
    }

    /// <summary>
    /// Banner tap: animated scroll to the page of the tracked live event, if there is one.
    /// </summary>
    public void OnLiveEventClick()
    {
        if (_activeLiveEventCampaign != -1)
        {
            ScrollToCampaign(_activeLiveEventCampaign);
        }
    }
        
    #endregion //Live Events
}
