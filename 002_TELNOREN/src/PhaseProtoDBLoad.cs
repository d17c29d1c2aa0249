/// <summary>
/// A boot phase to load the protoDB class list.
/// </summary>
public class PhaseProtoDBLoad : Phase
{
    private RalveRen _app = null;
    private Phase.PhaseResponse _resp = Phase.PhaseResponse.Normal;
    /// <summary>
    /// Real time in seconds when Setup started; used only to log how long the load took.
    /// </summary>
    private float _timeStart = -1.0f;

    //----------------------------------------------------
    public PhaseProtoDBLoad()
        : base()
    {
    }

    //----------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        _timeStart = UnityEngine.Time.realtimeSinceStartup;
        _resp = Phase.PhaseResponse.Normal;
        _app = (RalveRen)hostApp;
        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Loading prototypes..."));

        GlobalConfigManager configs = _app.GetGlobalConfig();

        // Passes the negation of useLocalData, unlike the localized text load, and reports through
        // both a completion callback and a separate error callback.
        _app.GetProtoDB().Load(
            _app.GetDataManager(),
            Files.protoDBFile,
            !configs.useLocalData,
            ProtoDBLoaded,
            false, false,
            OnProtoDBError);

        _app.GetEventManager().QueueEvent(new ObjectEvent(BootScreenHub.SetStatusMessageEventName, "tf_loading_protoDB"));
    }

    //----------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        _app.GetProtoDB().Teardown();

        _app = null;
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return _resp;
    }

    //--------------------------------------------------------------
    private void ProtoDBLoaded(string err)
    {
        // On success, logs the elapsed real time; for example, a start of 2.5 and an end of 4.0
        // logs 1.5. Any error text aborts the phase.
        if (string.IsNullOrEmpty(err))
        {
            float timeEnd = UnityEngine.Time.realtimeSinceStartup;
            float diff = timeEnd - _timeStart;
            LoggingManager.Log("ProtoDB Load: " + diff);
            _resp = PhaseResponse.Finished;
        }
        else
        {
            _resp = PhaseResponse.Abort;
        }
    }

    /// <summary>
    /// Shows a localized error popup. Its first action relaunches the app and its other action only
    /// closes the popup; neither changes _resp.
    /// </summary>
    private void OnProtoDBError()
    {
        LocalizationManager lm = _app.GetLocalizationManager();
        Helpers.QueueErrorPopup(
            lm.T("tf_asset_problem_title"),
            lm.T("tf_asset_problem_body"),
            _popup => { _app.Relaunch(); },
            null,
            _popup => { PopupManager.ClosePopup(_popup); },
            null,
            100,
            null,
            null
        );
    }
}
