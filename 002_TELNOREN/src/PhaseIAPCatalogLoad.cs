/*
 * Loads the store's refresh data and its purchase catalog side by side and finishes once both
 * callbacks have fired. With the network reachable the full catalog is loaded; otherwise only
 * offers are refreshed, and that call sets the catalog flag as well.
 */
using Json;

public class PhaseIAPCatalogLoad : Phase
{
    private bool _completeIAPloaded = false;
    private bool _completeRefreshes = false;
    private RalveRen _app = null;

    public PhaseIAPCatalogLoad()
        : base()
    {
    }

    /// <summary>
    /// Flags are cleared before the requests start, so a callback that fires during the call itself
    /// is not overwritten.
    /// </summary>
    public override void Setup(BaseApp hostApp)
    {
        _app = hostApp as RalveRen;
        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Downloading In-app Purchases Catalog..."));
        _completeIAPloaded = false;
        _completeRefreshes = false;
        _app.GetStoreManagerV2().ReloadRefreshesData(RefreshesLoadedCallback);
        if (_app.GetNetworkManager().IsNetworkReachable)
        {
            _app.GetStoreManagerV2().LoadIAPCatalog(IAPCatalogLoadedCallback);
        }
        else
        {
            _app.GetStoreManagerV2().RefreshOffers(IAPCatalogLoadedCallback);
        }
    }

    public override void Teardown(BaseApp hostApp)
    {
        _completeIAPloaded = false;
        _completeRefreshes = false;
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return _completeIAPloaded == true && _completeRefreshes == true ? Phase.PhaseResponse.Finished : Phase.PhaseResponse.Normal;
    }

    private void IAPCatalogLoadedCallback()
    {
        _completeIAPloaded = true;
    }

    private void RefreshesLoadedCallback()
    {
        _completeRefreshes = true;
    }
}
