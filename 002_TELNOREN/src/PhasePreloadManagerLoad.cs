/*
 * Gathers the lists of asset bundles to preload and downloads them in the background. Setup reads
 * the preload collections from a JSON resource unless the saved PreloadPhase option already holds
 * PreloadLevelTerminated. On Android it also starts a one-at-a-time download chain through
 * DownloadNextBundle, and Update reports Finished once Setup has run and that chain is done. The
 * phase listens for the StartPreloading and StartPreloadingCollection events, whose handlers start
 * the Preload or PreloadCollections coroutines. Each coroutine downloads its bundles one by one
 * and then stores PreloadLevelTerminated in the options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A boot phase dedicated to preloading.
/// </summary>
public class PhasePreloadManagerLoad : Phase, IEventListener
{
    // -----------Boot screen loading
    private RalveRen _app = null;

    /// <summary>
    /// Every bundle from every kept collection, in file order; a bundle named in two collections
    /// appears twice.
    /// </summary>
    private List<string> _preloadBundles = null;
    /// <summary>
    /// Maps each collection name to its bundle names; it is filled only when preloading has not
    /// been terminated.
    /// </summary>
    private Dictionary<string, List<string>> _preloadBundleCollections;

    private bool _isSetup = false;
    public static readonly string PreloadPhaseOptionsKey = "PreloadPhase";
    public static readonly string StartPreloadingEventName = "StartPreloading";
    public static readonly string StartPreloadingCollectionEventName = "StartPreloadingCollection";

    /// <summary>
    /// Stored under PreloadPhaseOptionsKey once a preload coroutine completes. Any saved value
    /// above it lets preloading run, and the default read is 0.
    /// </summary>
    public static readonly int PreloadLevelTerminated = -1;

    public static readonly string HAS_SEEN_MAP_2 = "HasSeenMap2";

    //used for android preloading
    List<string> _assetsToDownload = new List<string>();
    /// <summary>
    /// Index of the next entry of _assetsToDownload to request.
    /// </summary>
    int _assetIndex = 0;
    bool _isDownloadingAndroidBundles = false;
    
    //---------------------------------------------------------
    private bool IsDonePreloading
    {
        get
        {
            // True only after Setup has finished and no Android download chain is still running.
            if (_isDownloadingAndroidBundles == false && _isSetup == true) return (true);
            else return (false);
        }
    }

    //---------------------------------------------------------
    public PhasePreloadManagerLoad()
        : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Preloading scenes..."));
        _app = (RalveRen)hostApp;

        _app.GetEventManager().QueueEvent(new ObjectEvent(BootScreenHub.ClearDownloadStateEventName, this));
        _app.GetEventManager().QueueEvent(new ObjectEvent(BootScreenHub.SetStatusMessageEventName, "tf_loading_persistent"));

        _app.GetPreloadManager().Setup();
        int preloadStatus = _app.GetOptionsManager().GetIntSlow(PreloadPhaseOptionsKey, 0);


        _preloadBundles = new List<string>();
        _preloadBundleCollections = new Dictionary<string, List<string>>();
        if (preloadStatus > PreloadLevelTerminated)
        {
            // The resource holds an array of objects, each with a name and a bundles array; a
            // missing resource leaves both collections empty.
            TextAsset bundlePreloadCollections = Resources.Load(Files.bundlePreloadList) as TextAsset;
            if (bundlePreloadCollections != null)
            {
                Json.Value val = Json.Parser.Parse(bundlePreloadCollections.text);

                val.ForeachArray((i, preloadCollection) =>
                {
                    // When two collections share a name, only the first is kept, and the later
                    // one's bundles are not added to the full list either.
                    if (!_preloadBundleCollections.ContainsKey(preloadCollection["name"].AsString))
                    {
                        List<string> bundlesList = new List<string>();
                        preloadCollection["bundles"].ForeachArray((t, bundle) =>
                        {
                            bundlesList.Add(bundle.AsString);
                        });
                        _preloadBundleCollections.Add(preloadCollection["name"].AsString, bundlesList);
                        // The full preload downloads the bundles of every collection.
                        _preloadBundles.AddRange(bundlesList);
                    }
                });
            }
        }

        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        {

            TextAsset textBundlesToDownload = Resources.Load(Files.androidBundlePreloadList) as TextAsset;
            Json.Value val = Json.Parser.Parse(textBundlesToDownload.text);

            val.ForeachArray((i, v) =>
            {
                _assetsToDownload.Add(v.AsString);
            });


            // With an empty list the flag stays false, so the phase can finish right away.
            if (_assetsToDownload.Count > 0)
            {                
                _isDownloadingAndroidBundles = true;
                DownloadNextBundle();
            }
        }

        _isSetup = true;
        _app.GetEventManager().AddListener(this, StartPreloadingEventName);
        _app.GetEventManager().AddListener(this, StartPreloadingCollectionEventName);
    }

    /// <summary>
    /// Passed to DownloadAsset as its own completion callback, so each finished download requests
    /// the next one. With three names, calls start indices 0, 1 and 2, and the fourth call clears
    /// _isDownloadingAndroidBundles. The optional parameters match that callback's shape and are
    /// ignored.
    /// </summary>
    private void DownloadNextBundle(string s = null, object p = null)
    {
        if (_assetIndex >= _assetsToDownload.Count)
        {
            _isDownloadingAndroidBundles = false;
            return;
        }

        string assetName = _assetsToDownload[_assetIndex];
        _app.GetAssetManager().DownloadAsset(assetName, DownloadNextBundle);
        _assetIndex += 1;
    }

    //--------------------------------------------------------------
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        Phase.PhaseResponse result = (IsDonePreloading) ? Phase.PhaseResponse.Finished : Phase.PhaseResponse.Normal;

        return result;
    }

    //--------------------------------------------------------------
    public override void Teardown(BaseApp hostApp)
    {
        LoggingManager.Log("PhasePreloadManagerLoad.Teardown()");
        _isSetup = false;
        _app.GetPreloadManager().Teardown();
    }

    //--------------------------------------------------------------
    public bool HandleEvent(IEvent e)
    {
        LoggingManager.Log("PhasePreloadManagerLoad.HandleEvent(): " + e.GetName());
        if (e.GetName() == StartPreloadingEventName)
        {
            if (_app != null)
            {
                OptionsManager options = _app.GetOptionsManager();
                // A full preload starts only if the HasSeenMap2 option is set and preloading has
                // not been terminated; either way the event is reported as handled.
                if (options.GetBoolSlow(HAS_SEEN_MAP_2, false))
                {
                    int preloadStatus = options.GetIntSlow(PreloadPhaseOptionsKey, 0);
                    if (preloadStatus > PreloadLevelTerminated)
                    {
                        _app.CoroutineRunner.StartCoroutine(Preload());   
                    }
                }
            }
            return true;
        }
        else if (e.GetName() == StartPreloadingCollectionEventName)
        {
            // The event data carries the collection name; unknown names start nothing.
            string collectionName = e.GetData() as string;
            LoggingManager.Log("collectionName: " + collectionName);
            LoggingManager.Log("_app: " + _app);

            if (_preloadBundleCollections.ContainsKey(collectionName))
            {
             _app.CoroutineRunner.StartCoroutine(PreloadCollections(collectionName));
            }
            return true;
        }
        return false;
    }

    //---------------------------------------------------------
    public IEnumerator Preload()
    {
        // Turns off local bundles before downloading, then waits 5 seconds before the first
        // request.
        _app.GetAssetManager().SetAllowLocalBundles(false);
        yield return TimeCache.WaitForSeconds(5);

        bool downloading = false;

        for (int i = 0; i < _preloadBundles.Count; ++i)
        {
            string bundleName = _preloadBundles[i].ToLower();

            // A bundle is skipped, not retried, when the asset manager is not set up at its turn.
            if (_app != null && _app.GetAssetManager().IsSetup)
            {
                downloading = true;

                // Waits until no other download is in flight, so this coroutine's requests go out
                // one at a time.
                while (_app != null && _app.GetAssetManager().Downloading)
                {
                    yield return null;
                }

                try
                {
                    if (_app != null)
                    {
                        _app.GetAssetManager().DownloadAsset(bundleName, delegate (string name, object p)
                        {
                            downloading = false;
                        });
                    }
                }
                catch (Exception e)
                {
                    LoggingManager.Log(e.Message);
                }

                // The completion delegate clears downloading, so this loop holds back the next
                // bundle until the current one reports back.
                while (downloading)
                {
                    yield return null;
                }
            }
        }

        if (_app != null)
        {
            // Marks preloading as terminated, so a later Setup skips the collection list and
            // StartPreloading no longer starts Preload.
            _app.GetOptionsManager().SetIntSlow(PreloadPhaseOptionsKey, PreloadLevelTerminated);
        }

    }

    //---------------------------------------------------------
    public IEnumerator PreloadCollections(string collectionName)
    {
        // Waits 2 seconds before the first request.
        yield return TimeCache.WaitForSeconds(2);

        bool downloading = false;
        
        List<string> bundlesInCollection = new List<string>();
        bool listExists = _preloadBundleCollections.TryGetValue(collectionName, out bundlesInCollection);

        if (listExists)
        {
            for (int i = 0; i < bundlesInCollection.Count; ++i)
            {
                string bundleName = bundlesInCollection[i].ToLower();

                if (_app != null && _app.GetAssetManager().IsSetup)
                {
                    downloading = true;

                    while (_app != null && _app.GetAssetManager().Downloading)
                    {
                        yield return null;
                    }

                    try
                    {
                        if (_app != null)
                        {
                            _app.GetAssetManager().DownloadAsset(bundleName, delegate (string name, object p)
                            {
                                downloading = false;
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        LoggingManager.Log(e.Message);
                    }

                    while (downloading)
                    {
                        yield return null;
                    }
                }
            }
        }

        if (_app != null)
        {
           // Finishing even one collection stores PreloadLevelTerminated, which also keeps a later
           // StartPreloading from starting Preload and makes the next Setup skip the lists.
           _app.GetOptionsManager().SetIntSlow(PreloadPhaseOptionsKey, PreloadLevelTerminated);
        }
    }
}
