/*
 * Runs a horizontally swiped drawer of live-event cards with one indicator dot per card. Setup
 * loads the prefabs, hooks the drag-finished handler and registers the drawer URL handler, and it
 * must run before the list or tracking methods. RefreshEventList rebuilds the DrawerElements from
 * GetEventData's output. After each drag the view snaps to the card nearest the center, and that
 * card's dot is filled. _currentElement is the focused card, and every tracking call reports on
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class DrawerUIController : MonoBehaviour
{
    public UIScrollView     scrollView;
    public UIGrid           fragmentGrid;
    public UIGrid           dotGrid;

    public UILabel          nothingLabel;

    private UnityEngine.Object        _eventPrefab;
    private UnityEngine.Object        _dotPrefab;
    /// <summary>
    /// Index of the focused element in drawerElements; reset to 0 on each repopulate.
    /// </summary>
    private int             _currentElement;

    public List<DrawerElement> drawerElements;

    /// <summary>
    /// Registration token that Teardown uses to remove the drawer URL handler.
    /// </summary>
    private URLHandler.URLConfigHandle _handle;

    public void Setup()
    {
        drawerElements = new List<DrawerElement>();
        _eventPrefab = Resources.Load(Files.prefabDrawerEventFragment);
        _dotPrefab = Resources.Load(Files.prefabDrawerDotFragment);

        scrollView.onDragFinished += onDragFinished;

        if (RalveRen.Instance != null)
        {
            URLHandler urlHandler = RalveRen.Instance.GetURLHandler();
            if (urlHandler != null)
            {
                _handle = urlHandler.AddURLConfig("galtero", "drawer", URLHandlerCallback);
            }
        }
    }

    /// <summary>
    /// Handles the URLs built by DrawerEventFragment and opens the map room on the named campaign
    /// and map. A missing key yields a default pair, so that id is null. The URL is then swallowed.
    /// </summary>
    private void URLHandlerCallback(string url, List<KeyValuePair<string, string>> args, out bool shouldSwallowURL)
    {
        KeyValuePair<string, string> campaignArg = args.Find(x => x.Key == "campaignId");
        KeyValuePair<string, string> mapArg = args.Find(x => x.Key == "mapId");

        string campaignId = campaignArg.Value;
        string mapId = mapArg.Value;
        MapWatchtowerRoomParams param = new MapWatchtowerRoomParams();
        param.campaignProtoId = campaignId;
        param.mapProtoId = mapId;
        RoomUIController.Show(MapWatchtowerRoom.RoomName, param);
        shouldSwallowURL = true;
    }

    /// <summary>
    /// Snaps the drawer to the card whose x is nearest the visible center. The center is the scroll
    /// view's position plus the clip region's center and clip offset, and each card sits at the
    /// scroll view, grid and card positions added together. Only x is compared. The view tweens by
    /// the difference over 0.25 s, and the chosen card's dot is filled and tracked as a swipe.
    /// </summary>
    private void onDragFinished()
    {

        TrackingManager tm = RalveRen.Instance.GetTrackingManager();
        float currentDistance = -1.0f;
        Vector3 returnVector = Vector3.zero;
        Vector3 scrollViewPos = scrollView.transform.localPosition;

        scrollViewPos.x += scrollView.panel.baseClipRegion.x;
        scrollViewPos.x += scrollView.panel.clipOffset.x;
        scrollViewPos.y = 0.0f;
        scrollViewPos.z = 0.0f;
        for (int i = 0; i < drawerElements.Count; ++i)
        {
            DrawerElement e = drawerElements[i];
            Vector3 pos = scrollView.transform.localPosition;
            pos += fragmentGrid.transform.localPosition;
            pos += e.eventFragment.transform.localPosition;
            pos.y = 0.0f;
            pos.z = 0.0f;
            float distancefromScrollView = Vector3.Distance(scrollViewPos, pos);

            // -1 marks that no distance has been recorded yet. The strict < keeps the earlier card
            // on a tie.
            if (currentDistance == -1.0f || distancefromScrollView < currentDistance)
            {
                currentDistance = distancefromScrollView;
                returnVector = scrollViewPos - pos;

                returnVector.y = 0.0f;
                returnVector.z = 0.0f;
                _currentElement = i;
            }
        }

        // Exactly one dot is filled, matching the card the view snaps to.
        for (int i = 0; i < drawerElements.Count; ++i)
        {
            DrawerElement e = drawerElements[i];
            if (_currentElement == i)
            {
                e.dotFragment.ChangeFill(true);
                int timeLeftInSec = e.GetTrackingTimeLeft();
                tm.TrackEventMessage(e.eventTitle, "swipe", "event", timeLeftInSec);
            }
            else
            {
                e.dotFragment.ChangeFill(false);
            }
        }

        TweenHorizontalScrollView.Begin(scrollView, 0.25f, returnVector);
    }

    /// <summary>
    /// Tears down every current card and dot before building the new ones, so old and new elements
    /// never share the grids.
    /// </summary>
    public void RefreshEventList(List<CampaignPrototype> eventData)
    {
        ClearEventList();
        PopulateEventList(eventData);
    }

    /// <summary>
    /// Keeps only live-event campaigns that are available today at the current server time. A null
    /// campaign list yields an empty result.
    /// </summary>
    public static List<CampaignPrototype> GetEventData(CampaignManager cm)
    {
        List<CampaignPrototype> eventData = new List<CampaignPrototype>();
        List<CampaignPrototype> campaigns = cm.AvailableCampaigns;

        if (campaigns != null)
        {
            for (int i = 0; i < campaigns.Count; i++)
            {
                CampaignPrototype c = campaigns[i];
                long curTime = ServerTime.Now;
                bool available = CampaignPrototype.IsCampaignAvailableToday(c, curTime);
                if (c.Type == CampaignType.LiveEvent && available)
                {
                    eventData.Add(c);
                }
            }
        }

        return eventData;
    }

    /// <summary>
    /// Builds one element per campaign in the given order, then focuses the first one, fills its
    /// dot and tracks a click. With no events the "nothing" label is shown.
    /// </summary>
    private void PopulateEventList(List<CampaignPrototype> eventData)
    {
        TrackingManager tm = RalveRen.Instance.GetTrackingManager();

        fragmentGrid.Reposition();
        dotGrid.Reposition();

        for (int i = 0; i < eventData.Count; i++)
        {
            CampaignPrototype c = eventData[i];
            DrawerElement e = new DrawerElement();

            e.Setup(c, fragmentGrid.transform, dotGrid.transform, _eventPrefab, _dotPrefab);

            drawerElements.Add(e);
        }

        _currentElement = 0;
        if (drawerElements.Count > 0)
        {
            DrawerElement e = drawerElements[_currentElement];
            int timeLeftInSec = e.GetTrackingTimeLeft();
            e.dotFragment.ChangeFill(true);
            tm.TrackEventMessage(e.eventTitle, "click", "event", timeLeftInSec);
            nothingLabel.enabled = false;
        }
        else
        {
            nothingLabel.enabled = true;
        }

        // The final forced reposition lays out the newly added children.
        fragmentGrid.repositionNow = true;
        fragmentGrid.Reposition();

        dotGrid.repositionNow = true;
        dotGrid.Reposition();
    }

    private void ClearEventList()
    {
        for (int i = 0; i < drawerElements.Count; i++)
        {
            DrawerElement e = drawerElements[i];
            e.Teardown();
        }
        drawerElements.Clear();
    }

    /// <summary>
    /// Tracks a drawer open against the focused card, or with an empty title and 0 seconds when the
    /// drawer has no cards.
    /// </summary>
    public void TrackOpen()
    {
        TrackingManager tm = RalveRen.Instance.GetTrackingManager();
        if (drawerElements.Count > 0)
        {
            DrawerElement e = drawerElements[_currentElement];
            int timeLeftInSec = e.GetTrackingTimeLeft();
            tm.TrackEventMessage(e.eventTitle, "click", "event", timeLeftInSec);
        }
        else
        {
            tm.TrackEventMessage(string.Empty, "click", "event", 0);
        }
    }

    /// <summary>
    /// Same as TrackOpen, but records a dismissal.
    /// </summary>
    public void TrackDismissal()
    {
        TrackingManager tm = RalveRen.Instance.GetTrackingManager();
        if (drawerElements.Count > 0)
        {
            DrawerElement e = drawerElements[_currentElement];
            int timeLeftInSec = e.GetTrackingTimeLeft();
            tm.TrackEventMessage(e.eventTitle, "dismiss", "event", timeLeftInSec);
        }
        else
        {
            tm.TrackEventMessage(string.Empty, "dismiss", "event", 0);
        }
    }

    /// <summary>
    /// Undoes Setup: removes the URL handler, destroys all elements and unhooks the drag handler.
    /// </summary>
    public void Teardown()
    {
        RalveRen.Instance.GetURLHandler().RemoveURLConfig(_handle);
        ClearEventList();
        scrollView.onDragFinished -= onDragFinished;
    }
}
