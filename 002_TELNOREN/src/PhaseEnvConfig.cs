/*
 * Fetches the environment configuration from the info service and runs the app's server setup on
 * success. The first Update starts the request. A failure is retried once against a fixed fallback
 * URL, and a second failure is reported to the app and aborts the phase. Update returns Normal
 * until the callback sets the complete flag.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class PhaseEnvConfig : Phase
{
    RalveRen _app = null;
    bool _started = false;
    bool _complete = false;
    bool _isRetry = false;
    string _error = string.Empty;

    public PhaseEnvConfig() : base()
    { }

    public override void Setup(BaseApp hostApp)
    {
        _started = false;
        _app = (RalveRen)hostApp;

        _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Getting Environment Configuration data..."));
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        if (!_started)
        {
            _started = true;

            _GetEnvironmentData();
        }

        if (_complete)
        {
            if (!string.IsNullOrEmpty(_error))
            {
                _app.HandleLoadingError(_error);
                return Phase.PhaseResponse.Abort;
            }

            return Phase.PhaseResponse.Finished;
        }

        return Phase.PhaseResponse.Normal;
    }

    /// <summary>
    /// Debug builds with a baked server IP use that host on port 3200, release builds use the
    /// production URL, and debug builds without a baked IP keep whatever baseUrl already holds.
    /// </summary>
    private void _GetEnvironmentData()
    {
        //only change the url for non release builds and if a development ip exists
        if (Debug.isDebugBuild && GlobalConfigManager.BakedServerIPExists())
        {
            InfoService.baseUrl = string.Format("http://{0}:3200", GlobalConfigManager.GetBakedServerIP());
        }
        else if (!Debug.isDebugBuild)
        {
            InfoService.baseUrl = InfoService.productionUrl;
        }

        _app.CoroutineRunner.StartCoroutine(InfoService.GetEnvironmentConfiguration(InfoService.baseUrl, new OblaRix.AsynchronousProcedureCallbackType(_callback), true));
    }

    /// <summary>
    /// Runs after the first request and again after the fallback; _isRetry tells the two apart, so
    /// at most two attempts are made.
    /// </summary>
    private void _callback(string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            if (_isRetry)
            {
                _error = error;
                _complete = true;
                return;
            }

            _isRetry = true;
            _app.CoroutineRunner.StartCoroutine(InfoService.GetEnvironmentConfiguration("http://config-fallback.example", new OblaRix.AsynchronousProcedureCallbackType(_callback), false));
            return;
        }

        _CompleteEnvConfig();
    }

    /// <summary>
    /// Server setup runs before _complete is set, so Update reports Finished only after it has
    /// returned.
    /// </summary>
    private void _CompleteEnvConfig()
    {
        RalveRen.Instance.SetupServerEnvironment();

        _complete = true;
    }
}
