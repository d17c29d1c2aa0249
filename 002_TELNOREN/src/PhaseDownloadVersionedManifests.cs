/*
 * Makes sure the data and asset manifests for the versions the app currently holds exist in local
 * storage, downloading each one that is missing or not current. Setup checks both and starts a
 * coroutine for each download needed. The coroutines share an in-progress counter and can set the
 * state to Failed. Update turns the state into a phase response: Finished once no download is
 * running and none failed, Abort on failure. A successful download saves the file under
 * persistentDataPath and stores the version with the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Json;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.GZip;

public class PhaseDownloadVersionedManifests : Phase
{
    private const float DownloadTimeout = 15f;
    private const int DownloadRetires = 5;

    /// <summary>
    /// Phase progress; either coroutine can set Failed, which Update turns into Abort.
    /// </summary>
    private enum GetVersionsState
    {
        None = 0,
        DownloadInProgress,
        Complete,
        Failed
    }
    
    private GetVersionsState _state = GetVersionsState.None;
    private RalveRen _app = null;
    /// <summary>
    /// Last error text, written by each monitor run and by the save step; if it is non-empty when a
    /// download ends, the phase fails.
    /// </summary>
    private string _lastErr = "";
    /// <summary>
    /// Number of running downloads; each coroutine raises it at its start and lowers it on every
    /// exit path.
    /// </summary>
    private int _numDownloadsInProgress = 0;

    public PhaseDownloadVersionedManifests()
        : base()
    {
    }
    
    /// <summary>
    /// Both checks run here. A coroutine runs up to its first yield inside StartCoroutine, so the
    /// counter already includes any started download when the state is picked below. With nothing
    /// to fetch, the phase is Complete at once.
    /// </summary>
    public override void Setup(BaseApp hostApp)
    {
        _app = hostApp as RalveRen;
        _state = GetVersionsState.None;
        _numDownloadsInProgress = 0; 

        // Data manifest uses platform, not player types
        string assetURL = _app.GetGlobalConfig().GetDataURL();
        CheckForLatestVersionAndDownload(Versions.DataVersion, Files.dataManifestFile, _app.GetPlatformName(), assetURL);

        // Asset manifest uses player type
        string playerType = _app.GetQualitySettingsManager().GetPlayerType();
		string baseURL = _app.GetGlobalConfig().GetAssetURL(playerType);
        CheckForLatestVersionAndDownload(Versions.AssetVersion, Files.assetManifestFile, playerType, baseURL);

        _state = _numDownloadsInProgress == 0 ? GetVersionsState.Complete : GetVersionsState.DownloadInProgress;
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    /// <summary>
    /// A running phase moves to Complete when the counter reaches zero and returns Finished on the
    /// next call.
    /// </summary>
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        Phase.PhaseResponse response = Phase.PhaseResponse.Normal;

        if (_state == GetVersionsState.DownloadInProgress)
        {
            if (_numDownloadsInProgress == 0)
            {
                _state = GetVersionsState.Complete;
            }
        }
        else if (_state == GetVersionsState.Complete)
        {
            response = Phase.PhaseResponse.Finished;
        }
        else if (_state == GetVersionsState.Failed)
        {
            response = Phase.PhaseResponse.Abort;
        }

        return response;
    }
    
    /// <summary>
    /// manifestFilename is a format string given the version as argument 0 and playerType as
    /// argument 1. A download starts when IsCurrentVersion returns false or the file for the
    /// current version is not in persistentDataPath; an empty current version counts as missing.
    /// </summary>
    private void CheckForLatestVersionAndDownload(string versionName, string manifestFilename, string playerType, string baseURL)
    {
        bool versionRefresh = _app.IsCurrentVersion(versionName);

        // Now check for the file manifest if we think we're up to date
        bool dataFileValid = false;
        string currentVersion = _app.GetVersion(versionName);
        if (!string.IsNullOrEmpty(currentVersion))
        {
            string checkFile = string.Format(manifestFilename, currentVersion, playerType);
            dataFileValid = File.Exists(FileUtils.MakeFilePath(Application.persistentDataPath, checkFile));
        }

        if (!versionRefresh || !dataFileValid)
        {
            _app.CoroutineRunner.StartCoroutine(DownloadManifestFile(versionName, manifestFilename, playerType, baseURL));
        }
    }

    /// <summary>
    /// Downloads one manifest for the app's current version of versionName and saves it locally,
    /// reading the version only after waiting one frame.
    /// </summary>
    private IEnumerator DownloadManifestFile(string versionName, string manifestFilename, string playerType, string baseURL)
    {
        // Raised before the first yield so Setup's count already includes it.
        _numDownloadsInProgress = _numDownloadsInProgress + 1;

        // We need this to allow any previous string assignment to calculate correctly (have to wait one frame for these)
        yield return null;

        string version = _app.GetVersion(versionName);
        string dataFile = string.Format(manifestFilename, version, playerType);
        
        string dataURL = FileUtils.MakeFilePath(baseURL, dataFile);

        // Append a cache buster if this is going over the web
        string cacheBuster = string.Empty;
        if (dataURL.StartsWith("http"))
        {
            cacheBuster = "?t=" + UnityEngine.Random.Range(0, int.MaxValue);
        }

        string currentVersion = _app.GetVersion(versionName);
        LoggingManager.Log("PhaseDownloadVersionedManifests: Getting latest versioned file from server (" + currentVersion + " -> " + dataURL + ")");
        
        byte[] data = null;

        using (UnityEngine.Experimental.Networking.UnityWebRequest dataReq = UnityEngine.Experimental.Networking.UnityWebRequest.Get(dataURL + cacheBuster))
        {
            dataReq.SetRequestHeader("Cache-Control", "no-cache");
            dataReq.SetRequestHeader("Pragma", "no-cache");
            // The monitor hands back this request's own error, so the other manifest download's
            // monitor cannot change it.
            string dataErr = string.Empty;
            yield return _app.CoroutineRunner.StartCoroutine(MonitorDownloadWithTimeout(dataReq, PhaseDownloadVersionedManifests.DownloadTimeout, PhaseDownloadVersionedManifests.DownloadRetires, e => dataErr = e));
            if (!string.IsNullOrEmpty(dataErr))
            {
                // A network error fails the phase at once and is reported to the app; nothing is
                // written.
                _state = GetVersionsState.Failed;                
                LoggingManager.Log("Failed to download: " + dataURL + cacheBuster + "\n--" + dataErr);
                _app.HandleLoadingError(dataErr);
                _numDownloadsInProgress = _numDownloadsInProgress - 1;
                yield break;
            }
            data = dataReq.downloadHandler.data;
        }

        // Zero bytes is treated as an error instead of saving an empty manifest.
        if (data != null && data.Length > 0)
        {
            try
            {
                string savePath = FileUtils.MakeFilePath(Application.persistentDataPath, dataFile);
                LoggingManager.Log("PhaseDownloadVersionedManifests: Saving local file (" + currentVersion + " -> " + savePath + ")");

                MemoryStream dataStream = new MemoryStream(data);

                // FileMode.Create replaces an older file with the same name.
                using (Stream stream = new BufferedStream(new FileStream(savePath, FileMode.Create, FileAccess.Write)))
                {
                    dataStream.WriteTo(stream);
                }

                _app.GetTrackingManager().GlobalTrack("versionfile", data.Length, "end", dataFile, string.Empty);

                // Sets and stores the version read at the start; an exception in the save skips
                // both calls.
                _app.SetVersion(versionName, version);
                _app.StoreVersion(versionName);
            }
            catch (Exception ex)
            {
                _lastErr = ex.Message;
                _app.GetTrackingManager().GlobalTrack("versionfile", data.Length, "fail", dataFile, string.Empty);
            }
        }
        else
        {
            _lastErr = "Download " + dataURL + " returned no data";
            _app.GetTrackingManager().GlobalTrack("versionfile", 0, "fail", dataFile, string.Empty);
        }

        // Failure is judged by the shared _lastErr, so an error left by the save step or by a
        // monitor fails the phase.
        _numDownloadsInProgress = _numDownloadsInProgress - 1;
        if (!string.IsNullOrEmpty(_lastErr))
        {
            _state = GetVersionsState.Failed;
        }
    }
    
    // Now we also need to implement our own download monitor since the release version of Unity doesn't have one... :(
    private IEnumerator MonitorDownloadWithTimeout(UnityEngine.Experimental.Networking.UnityWebRequest www, float timeout, int retires, Action<string> onDone)
    {
        float timeSinceLastProgress = Time.time;
        float lastProgress = 0f;
        int numRetires = retires;
        string err = string.Empty;
        www.Send();

        bool valid = true;
        while (!www.isDone && valid)
        {
            float progress = www.downloadProgress;

            if (!Mathf.Approximately(lastProgress, progress))
            {
                timeSinceLastProgress = Time.time;
            }
            lastProgress = progress;
            
            if (Time.time - timeSinceLastProgress > timeout)
            {    
                if (_app != null && _app.GetEventManager() != null)
                {
                    _app.GetEventManager().TriggerEvent(new ObjectEvent(NetworkManager.PoorNetworkConditionEventName, null));
                }

                numRetires--;
                // Reset everything on retry
                lastProgress = 0f;
                timeSinceLastProgress = Time.time;
                if (numRetires == 0)
                {
                    valid = false;
                    err = "Request timeout";
                }
            }
            else
            {
                yield return null;
            }
        }

        // If we exit early on timeout, keep the timeout error; otherwise take the request's own error
        err = (valid && string.IsNullOrEmpty(err)) ? www.error : err;
        // On success this stores the request's own error, normally null or empty, which clears an
        // older message.
        _lastErr = err;
        onDone(err);
    }
}
