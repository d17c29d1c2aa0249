/*
 * Pairs one live-event campaign's drawer card with its page-indicator dot, and creates and
 * destroys the two together so the card and dot grids stay the same length and order. eventTitle
 * is the name the drawer reports to tracking.
 */
using System;
using UnityEngine;

public class DrawerElement
{
    public DrawerEventFragment  eventFragment;
    public DrawerDotFragment    dotFragment;
    public string               eventTitle;

    /// <summary>
    /// Instantiates both prefabs under their grids and resets each local transform so the grid
    /// decides the layout. The dot starts empty, and the controller fills the one for the focused
    /// card.
    /// </summary>
    public void Setup(CampaignPrototype proto, Transform drawerGrid, Transform dotGrid, UnityEngine.Object eventPrefab, UnityEngine.Object dotPrefab)
    {
        GameObject newEventGo = MonoBehaviour.Instantiate(eventPrefab) as GameObject;
        DrawerEventFragment eventFragment = newEventGo.GetComponent<DrawerEventFragment>();
        eventFragment.Setup(proto);
        Transform eventTf = newEventGo.transform;
        eventTf.parent = drawerGrid.transform;
        eventTf.localPosition = Vector3.zero;
        eventTf.localScale = Vector3.one;
        eventTf.localRotation = Quaternion.identity;

        this.eventFragment = eventFragment;

        GameObject newDotGo = MonoBehaviour.Instantiate(dotPrefab) as GameObject;
        DrawerDotFragment dotFragment = newDotGo.GetComponent<DrawerDotFragment>();
        Transform dotTf = dotFragment.transform;
        dotTf.parent = dotGrid.transform;
        dotTf.localPosition = Vector3.zero;
        dotTf.localScale = Vector3.one;
        dotTf.localRotation = Quaternion.identity;
        dotFragment.ChangeFill(false);
        this.dotFragment = dotFragment;
        // The campaign's prototype id serves as the tracking label.
        eventTitle = proto.ProtoID;
    }

    /// <summary>
    /// Both objects are detached before Destroy, which Unity defers to the end of the frame, so a
    /// grid reposition in the same frame no longer counts them. The event fragment detaches itself
    /// in its own Teardown.
    /// </summary>
    public void Teardown()
    {
        eventFragment.Teardown();
        GameObject.Destroy(eventFragment.gameObject);
        eventFragment = null;

        dotFragment.transform.parent = null;
        GameObject.Destroy(dotFragment.gameObject);
        dotFragment = null;
    }

    /// <summary>
    /// Seconds until the card's endTime, floored at 0; e.g. endTime 1000 at server time 1200 gives
    /// 0.
    /// </summary>
    public int GetTrackingTimeLeft()
    {
        return (int)Mathf.Max(eventFragment.endTime - (int)ServerTime.Now, 0);
    }
}
