/*
 * Ties one inbox tab to a message feed filtered to a single configured category. Setup only stores
 * the app and tab state and hides the feed. The feed is built the first time the tab becomes
 * active and torn down and hidden when it becomes inactive, so only the visible tab keeps live
 * cells.
 */
using System.Linq;
using UnityEngine;

public class InboxItemCollectionHub : InboxTabContentHub
{
    [SerializeField] private InboxItemFeedHub feedHub;
    [SerializeField] private GlobalConfigManager.InboxSettings.ItemCategory category;
    [SerializeField] private InboxManager.Sorting sorting = InboxManager.Sorting.Descending;

    private bool _isSetup;
    private RalveRen _app;
    private Json.Value _state;

    protected override void OnBecameActive()
    {
        if (!_isSetup)
        {
            _isSetup = true;
            feedHub.gameObject.SetActive(true);
            // The one category is turned into its message types through the inbox settings, and
            // the feed shows only those.
            feedHub.Setup(_app, _state, sorting, _app.GetGlobalConfig().inboxSettings.GetMessageTypesForCategories(new[] { category }).ToArray());
        }
    }

    protected override void OnBecameInactive()
    {
        // Guards against tearing down a feed that was never built.
        if (_isSetup)
        {
            _isSetup = false;
            feedHub.Teardown();
            feedHub.gameObject.SetActive(false);
        }
    }

    public override void Setup(RalveRen app, Json.Value state)
    {
        _app = app;
        _state = state;
        feedHub.gameObject.SetActive(false);
    }

    public override void Teardown()
    {
        _app = null;
        _state = null;
    }
}
