/*
 * Loads the four stored version strings, then asks the server for its current build versions and
 * applies them. Setup sends the transaction, and Update returns whatever response the success or
 * failure callback leaves in _resp, which stays Normal until one of them changes it. A reply
 * carrying a hard or soft gate key goes to GateCheck instead of being applied. A
 * service-unavailable failure shows a restart-or-quit popup, and in both of these cases the phase
 * keeps waiting.
 */
using System;
using Json;

public class PhaseGetManifestVersions : Phase
{
    private RalveRen _app = null;
    private Phase.PhaseResponse _resp = Phase.PhaseResponse.Normal;

    public PhaseGetManifestVersions()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        _app = hostApp as RalveRen;
        _app.LoadVersion(Versions.AssetVersion);
        _app.LoadVersion(Versions.DataVersion);
        _app.LoadVersion(Versions.TransactionVersion);
        _app.LoadVersion(Versions.PlatformVersion);

        _resp = Phase.PhaseResponse.Normal;
        Json.Value req = Json.Factory.CreateObject(null);
        hostApp.GetAlvitiaNet().TransactionEngine.SendTransaction("UserController", "GetTransactionBuildVersion", req,
            new Action<Json.Value>(OnSuccess), new Action<AlvitiaHTTPCode, Json.Value>(OnFailure));
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return _resp;
    }

    /// <summary>
    /// Download protocols default to http when the server omits them and are set before the
    /// versions are checked. Versions are applied only when all four are non-empty; a missing one,
    /// or any exception while reading, aborts the phase.
    /// </summary>
    private void OnSuccess(Json.Value resp)
    {
        Json.Value result = resp["result"];

        if (!result[_app.ServerHardGate].IsEmpty ||
            !result[_app.ServerSoftGate].IsEmpty)
        {
            _app.GateCheck(result);
        }
        else
        {
            try
            {
                string assetVer = result[Versions.AssetVersion].AsString;
                string dataVer = result[Versions.DataVersion].AsString;
                string tranVer = result[Versions.TransactionVersion].AsString;
                string platVer = result[Versions.PlatformVersion].AsString;
                string assetProtocol = Json.Converter.AsString(result["AssetProtocol"], "http");
                string dataProtocol = Json.Converter.AsString(result["DataProtocol"], "http");

                _app.GetGlobalConfig().SetDownloadProtocols(assetProtocol, dataProtocol);

                LoggingManager.Log("PhaseGetManifestVersions: Server Versions: " + Json.Writer.Write(result, true, "    "));

                bool versionsValid = true;
                // The && chain stops at the first empty version, so only that one gets logged.
                versionsValid = versionsValid && AssertVersion(assetVer, Versions.AssetVersion);
                versionsValid = versionsValid && AssertVersion(dataVer, Versions.DataVersion);
                versionsValid = versionsValid && AssertVersion(tranVer, Versions.TransactionVersion);
                versionsValid = versionsValid && AssertVersion(platVer, Versions.PlatformVersion);


                if (!versionsValid)
                {
                    _resp = Phase.PhaseResponse.Abort;
                    return;
                }

                _app.SetVersion(Versions.AssetVersion, assetVer);
                _app.SetVersion(Versions.DataVersion, dataVer);
                _app.SetVersion(Versions.TransactionVersion, tranVer);
                _app.SetVersion(Versions.PlatformVersion, platVer);

                _resp = Phase.PhaseResponse.Finished;
            }
            catch (Exception ex)
            {
                LoggingManager.LogException(ex);
                _resp = Phase.PhaseResponse.Abort;
            }
        }
    }

    /// <summary>
    /// Only SERVICE_UNAVAILABLE leads to the popup, whose buttons relaunch or quit, and _resp is
    /// left unchanged. Every other code is logged and aborts.
    /// </summary>
    private void OnFailure(AlvitiaHTTPCode code, Json.Value resp)
    {
		if(code == AlvitiaHTTPCode.SERVICE_UNAVAILABLE)
		{
			LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();
			Helpers.QueueConfirmPopup(
				lm.T("tf_service_down_title"),
				lm.T("tf_service_down_body"),
				(behaviour)=>{
					RalveRen.Instance.Relaunch();
				},
				lm.T("tf_service_down_restart_button"),
				(behaviour)=>{
					UnityEngine.Application.Quit();
				},
				lm.T("tf_service_down_quit_button"),
				false
			);
		} 
		else 
		{
			LoggingManager.LogError("Unable to get latest versions. HTTP error code: " + code);
			_resp = Phase.PhaseResponse.Abort;
		}
    }
    
    private void OnFailure(AlvitiaHTTPCode code, Json.Value resp, string moreInfo)
    {
        LoggingManager.LogError("Unable to get latest versions! " + moreInfo + " HTTP error code: " + code);
        _resp = Phase.PhaseResponse.Abort;
    }

    /// <summary>
    /// Returns false and logs the version name for a null or empty version.
    /// </summary>
    private bool AssertVersion(string version, string versionName)
    {
        bool valid = !string.IsNullOrEmpty(version);
        if (!valid)
        {
            LoggingManager.LogError("No version for " + versionName + " specified!");
        }
        return valid;
    }
}
