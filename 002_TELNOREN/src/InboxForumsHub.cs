/*
 * Inbox tab that lists forum links from the global config. The rows are rebuilt on each activation
 * and destroyed on deactivation, and the scroll position is kept in the tab's state object across
 * visits. Setup must run first, since activation reads _app and _state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InboxForumsHub : InboxTabContentHub
{
    [SerializeField]
    private UIGrid grid = null;
    [SerializeField]
    private UIScrollView scrollView = null;
    [SerializeField]
    private InboxForumItemHub itemTemplate = null;

    private RalveRen _app = null;
    private Json.Value _state = null;
    private float _yScrollFudge = 0f;
    private List<InboxForumItemHub> _items = new List<InboxForumItemHub>();

    /// <summary>
    /// Scroll offset from the top, as seen through the panel clip. The setter resets the view,
    /// records the reset offset in _yScrollFudge, then moves by value. Because MoveRelative lowers
    /// clipOffset.y by the amount moved, the getter reads back the value set. For 300: softness -
    /// (offset0 - 300 - (offset0 - softness)) = 300.
    /// </summary>
    public float ScrollPositionY
    {
        get
        {
            return scrollView.panel.clipSoftness.y - (scrollView.panel.clipOffset.y - _yScrollFudge);
        }
        set
        {
            scrollView.ResetPosition();
            _yScrollFudge = scrollView.panel.clipOffset.y - scrollView.panel.clipSoftness.y;
            scrollView.MoveRelative(new Vector3(0f, value, 0f));
        }
    }

    public override void Setup(RalveRen app, Json.Value state)
    {
        _app = app;
        _state = state;

        itemTemplate.gameObject.SetActive(false);

        grid.Reposition();
        scrollView.ResetPosition();
    }

    public override void Teardown()
    {
        _app = null;
        _state = null;
    }

    protected override void OnBecameActive()
    {
        // Builds the rows two frames after activation, reusing pooled items or instantiating the
        // hidden template. It then lays out the grid and restores the saved scroll position.
        StartCoroutine(_app.DoAfterFrames(2, delegate () {
            List<InboxForumItem> forumItems = _app.GetGlobalConfig().inboxSettings.forumItems;
            Helpers.CreateReusableItemsWithPool<InboxForumItemHub>(
                forumItems.Count, _items, grid.transform, 
                () => 
                {
                    return Instantiate<InboxForumItemHub>(itemTemplate);
                }, 
                (index, item) => 
                {
                    item.Setup(_app, forumItems[index]);
                });

            grid.Reposition();
            ScrollPositionY = _state["scrollPosition"].AsFloat;
        }));
    }

    protected override void OnBecameInactive()
    {
        // Save off current scroll position
        _state["scrollPosition"] = Json.Factory.CreateFloat(ScrollPositionY);

        // Each row is torn down and destroyed and the list is emptied, so the next activation
        // creates fresh rows.
        for (int i = 0; i < _items.Count; ++i)
        {
            _items[i].Teardown();
            _items[i].gameObject.SetActive(false);

            Destroy(_items[i].gameObject);
        }
        _items.Clear();
    }
}
