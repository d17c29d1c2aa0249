/// <summary>
/// Loading phase: Setup starts an asynchronous store catalog reload, Update reports Normal until
/// the reload's completion callback switches it to Finished, and Teardown unloads the store data
/// again.
/// </summary>
public class PhaseStoreLoad : Phase
{
    private RalveRen _app;
    private Phase.PhaseResponse _resp;

    public override void Setup(BaseApp hostApp)
    {
        _app = (RalveRen)hostApp;
        _resp = Phase.PhaseResponse.Normal;
        _app.GetStoreManager().ReloadCatalogData(() => { _resp = PhaseResponse.Finished; });
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app.GetStoreManager().UnloadData();
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return _resp;
    }
}
