using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Xenon;

///<summary>
///The manager managing which assets are in cache and which asset manifest we're using
///</summary>
public class AssetManager
{
	public delegate bool FreeDiskSpaceCheckFunc();

	private AssetLoadQueue _loadQueue = null;
	private Dictionary <string, Asset> _loadedAssets = new Dictionary<string, Asset>();
	private List <Asset> _loadedAssetList = new List<Asset>(); 
	private AssetManifest _manifest = null;
	private IAssetLoader _loader = null;
	private IAssetLoader _resourcesLoader = null;
	private bool _useBundles = true;
	private HashSet<string> _fetchedAssets = new HashSet<string>();
	private string _assetDownloadURL = null;
	private Dictionary<string, float> _progressScratchList = new Dictionary<string, float>();

	private FreeDiskSpaceCheckFunc _freeDiskSpaceCheck = null;
	private System.Action<string> _panicCallback = null;

	private bool _allowLocalBundles = false;

	/// <summary>
	/// A URL that starts with "file", including one switched to a local bundle in streaming assets,
	/// marks the asset as local. Local assets are left out of download progress.
	/// </summary>
	public void SetupURL(Asset asset, string baseURL, bool forceLocal = false)
	{
		string url = FileUtils.UrlEscape(FileUtils.MakeFilePath(new string[]{baseURL, asset.assetPath}));
		if (_allowLocalBundles)
		{
			FrameworkHelpers.CheckStreamingAssetsForBundle(asset.bundleName, ref url);
		}
		asset.isAssetLocal = (forceLocal) ? true : url.StartsWith("file");
		asset.url = url;
	}
	
	///<summary>
	///True when the asset manager has been setup correctly as well.
	///If this is set, the other methods will are fully functioning
	///</summary>
	public bool IsSetup {get; private set;}
	
	///<summary>
	///If using asset bundles. Set in Setup
	///</summary>
	public bool IsUsingBundles 
	{
		get
		{
			return _useBundles;
		}
	}

	///<summary>
	///If true, limits the number of asset bundles downloaded at once to 1, otherwise does no limitation. <br />
	///Throttling can help with the preloader screen, but disabling could theoretically improve spin performance
	///</summary>
	public bool ThrottleLoading {get; set;}
	
	///<summary>
	///Is the autmanager actively downloading
	///</summary>
	public bool Downloading
	{
		get
		{
			return (_loader != null) ? _loader.Downloading : false;
		}
	}

	public void SetAllowLocalBundles(bool allow)
	{
		_allowLocalBundles = allow;
	}

	public void AddAssetDownloadCallback(Asset.AssetDownload cb)
	{
		if (_loader != null)
		{
			_loader.AddAssetDownloadCallback(cb);
		}
	}
	
	public void RemoveAssetDownloadCallback(Asset.AssetDownload cb)
	{
		if (_loader != null)
		{
			_loader.RemoveAssetDownloadCallback(cb);
		}
	}

	public void AddAssetDownloadedCallback(Asset.AssetDownloaded cb)
	{
		if (_loader != null)
		{
			_loader.AddAssetDownloadedCallback(cb);
		}
	}
	
	public void RemoveAssetDownloadedCallback(Asset.AssetDownloaded cb)
	{
		if (_loader != null)
		{
			_loader.RemoveAssetDownloadedCallback(cb);
		}
	}

	public void AddAssetPoorConnectionCallback(Asset.AssetPoorConnection cb)
	{
		if (_loader != null)
		{
			_loader.AddAssetPoorConnectionCallback(cb);
		}
	}

	public void RemoveAssetPoorConnectionCallback(Asset.AssetPoorConnection cb)
	{
		if (_loader != null)
		{
			_loader.RemoveAssetPoorConnectionCallback(cb);
		}
	}
	
	///<summary>
	///Prepares an asset manager to recieve asset requests by making sure it has a valid manifest to work with
	///</summary>
	///<param name = "assetManifest">
	///The AssetManifest to use to keep track of all our asset information
	///</param>
	///<param name = "coroutineRunner">
	///The MonoBehaviour to actually run any async asset requests on
	///</param>
	///<param name = "baseAssetURL">
	///The base url of where to load the assets from
	/// </param>
	///<param name = "useBundles">
	///True to use asset bundles, false for load from a disk
	///</param>
	///<param name = "maxAsyncAssetDownloaders">
	///Throttle of max async requests that can happen at once.
	///</param>
	///<param name = "diskSpaceFunc">
	///Function that returns true if the disk has enough space.
	///</param>
	///<param name = "panicCallback">
	///callback that gets the error when a asset load fails.
	///</param>
	public void Setup(AssetManifest assetManifest, MonoBehaviour coroutineRunner, 
		string baseAssetURL, bool useBundles, int maxAsyncAssetDownloaders, FreeDiskSpaceCheckFunc diskSpaceFunc = null, System.Action<string> panicCallback = null)
	{
		// A second Setup call only logs an error, so all settings from the first call stay in
		// place until Teardown.
		if(IsSetup)
		{
			Debug.LogError("Attempting to call AssetManager::Setup more than once");
			return; //We can only call setup once, do nothing
		}
		
		_loadQueue = new AssetLoadQueue();
		_loadQueue.Setup(coroutineRunner, maxAsyncAssetDownloaders);

		_manifest = assetManifest;
		_useBundles = useBundles;
		_assetDownloadURL = baseAssetURL;
		_freeDiskSpaceCheck = diskSpaceFunc;
		_panicCallback = panicCallback;
		
		
		//Setup our loader based on whether we're using asset bundles
		_loader = new RemoteAssetLoader();
		_loader.Setup(baseAssetURL);

		//The local bundle loader used for creative packs
		_resourcesLoader = new ResourcesAssetLoader();
		_resourcesLoader.Setup(baseAssetURL);

		ThrottleLoading = true;

		IsSetup = true;
	}

	public void SetBaseAssetURL(string baseAssetURL)
	{
		if (baseAssetURL != _assetDownloadURL)
		{
			LoggingManager.Log("New Base URL: " + baseAssetURL);

			//Purge cache as the old assets are no longer valid
			PurgeCache();
			_loader.Setup(baseAssetURL);
			_resourcesLoader.Setup(baseAssetURL);
			_assetDownloadURL = baseAssetURL;
		}
	}

	public void Teardown()
	{
		IsSetup = false;
		
		LoggingManager.Log("Tearing down asset manager...");
		
		_loadQueue.Teardown();
		_loadQueue = null;
		
		UnloadAssets();
		if(_loader != null)
		{
			_loader.Update();
		}
		// UnloadAssets only frees unreferenced assets, so PurgeCache also unloads the ones still
		// held.
		PurgeCache(); //Just to be safe
		
		// After this the AssetManager cannot be used again until Setup, and the loaders are not
		// null-checked here, so Teardown must follow Setup.
		_loader.Teardown();
		_resourcesLoader.Teardown();
		_manifest = null;
		_loader = null;
		
		_freeDiskSpaceCheck = null;

		_panicCallback = null;
	}
	
	public void DownloadAsset(string bundleName, System.Action<string, object> callback, object param = null)
	{
		int version = 0;
		uint crc = 0;

		// When the disk space check fails, nothing is loaded and the callback is never called.
		if(_freeDiskSpaceCheck != null && !_freeDiskSpaceCheck())
		{
			return;
		}
		
		if(!_useBundles)
		{
			if(callback != null)
			{
				callback(bundleName, param);
			}
			return;
		}
		
		bool local = false;
		long size = 0;
		string bundlePath = _manifest.GetBundlePath(bundleName, _useBundles, out version, out crc, out size, out local);
		// The callback is run for an unknown bundle, and the method then returns without queuing
		// a request.
		if(string.IsNullOrEmpty(bundlePath))
		{
			LoggingManager.LogError("Failed to download asset: " + bundleName);
			if(callback != null)
			{
				callback(bundleName, param);
			}
			return;
		}
		if (local)
		{
			Debug.LogError("Attempting to load a bundle that is marked as for local use only: " + bundleName);
			return;
		}
		if(_manifest.UseBundleHash)
		{
			bundlePath = _manifest.GetHashByBundleName(bundleName);
		}
		Asset a = new Asset(bundleName, bundlePath, bundleName, version, crc, _loader, new string[]{});
		AssetLoadQueue.AssetRequest request = _loadQueue.GetRequestObject();
		request.Clear();
		request.asset = a;
		request.handle = null;
		request.downloadOnly = true;
		request.loader = _loader;
		request.assetName = bundleName;
		SetupReqest(request, false);
	
		_loadQueue.ActivateRequest(request);
		// This extra reference keeps the download-only asset from being unloaded until its
		// callback runs Unref.
		a.Ref();
		request.callback = (Asset asset, string err)=>
		{
			asset.Unref();
			if(callback != null)
			{
				callback(bundleName, param);
			}
			// The downloaded bundle is only registered once the load finishes, so it is freed on
			// the next Update unless something has taken a reference to it.
			_loadedAssets[bundleName] = asset;
			_loadedAssetList.Add(asset);
		};
		// Marks the bundle as fetched so LoadAssetSync can later load it synchronously.
		_fetchedAssets.Add (bundleName);
	}
	
	private void SetupReqest(AssetLoadQueue.AssetRequest req, bool forceLocal)
	{
		// This overwrites the request's bundle path, crc and version with the manifest's values
		// for the asset name.
		req.bundlePath = _manifest.GetBundleName(req.assetName, out req.crc, out req.version);
		SetupURL(req.asset, _assetDownloadURL, forceLocal);
	}
	
	///<summary>
	///Gets the asset requested if we have already downloaded it. Asserts if we load it now.
	///WARNING! Unless using resources pack, only call this from the load callback of another asset or
	///the edit prefab post-processor. Otherwise, use the Asynchronous version
	///</summary>
	public AssetHandle<T> LoadAssetSync<T>(string assetName, bool forceNoRequirement = false) where T : UnityEngine.Object
	{
		if(_freeDiskSpaceCheck != null && !_freeDiskSpaceCheck())
		{
			return null;
		}
		
		int version = 0;
		uint crc = 0;
		bool local = false;
				
		// An unknown name returns an empty handle, and callers must handle IsLoaded being false.
		string bundlePath = GetAssetInfo(assetName, out version, out crc, out local);
		if(string.IsNullOrEmpty(bundlePath))
		{
			LoggingManager.LogWarning("Failed to find assetpath for: " + assetName);
			return new AssetHandle<T>(null);
		}	
		
		Asset asset = null;
		_loadedAssets.TryGetValue(assetName, out asset);
		
		if(asset != null)
		{
			return new AssetHandle<T>(asset);
		}
		
		IAssetLoader loader = local ? _resourcesLoader : _loader;
		asset = new Asset(assetName, bundlePath, bundlePath, version, crc, loader, _manifest.GetDependenciesForAsset(assetName));
		asset.type = typeof(T);
		
		_loadedAssets[assetName] = asset;
		_loadedAssetList.Add(asset);
		
		AssetHandle<T> handle = new AssetHandle<T>(asset);
		
		if(_useBundles && asset.assetDependencies != null && asset.assetDependencies.Length > 0)
		{
			for(int i = 0; i < asset.assetDependencies.Length; ++i)
			{
				// Dependencies are loaded synchronously first, and each adds a handle, so the
				// parent's dependency count is reached before the asset itself loads.
				handle.DependencyLoaded(LoadAssetSync<GameObject>(asset.assetDependencies[i]), this);
			}
		}
		
		// Outside play mode the load always runs, and in play mode only for prefetched assets or
		// when forced. Otherwise the returned handle stays empty.
		if(_fetchedAssets.Contains(assetName) 
			|| forceNoRequirement 
			|| !Application.isPlaying // Outside of the actual game, in other words, editor loads by design
			)
		{
			//If it was pre-downloaded, great, just spin through the enumerator and we'll have it
			IEnumerator en = loader.LoadAsset(asset, false, null, false, _allowLocalBundles);
			// Runs the loader's coroutine to the end on this frame instead of spreading it over
			// frames.
			while(en.MoveNext())
			{
				
			}
		}
		else
		{
			//loading a non downloaded asset in "production" e.g. this can't happen on Android, iOS or WebPlayer but can (currently) in editor
			Debug.LogWarning("You cannot load an asset '" + assetName + "' synchronously that hasn't previously been downloaded");
		}
		
		return handle;
	}
	
	///<summary>
	///Gets the asset requested<br />
	///</summary>
	public AssetHandle<T> LoadAssetAsync<T>(string assetName, System.Action<AssetHandle<T>, object> onLoadCallback, object callbackParam = null, bool loadAll = false, bool overrideForceLocal = false) where T : UnityEngine.Object
	{
		if(_freeDiskSpaceCheck != null && !_freeDiskSpaceCheck())
		{
			return null;
		}
		
		int version = 0;
		uint crc = 0;
		bool forceLocal = false;
		AssetHandle<T> handle = null;
		string bundlePath = null;
			
		if (!string.IsNullOrEmpty(assetName))
		{
			bundlePath = GetAssetInfo(assetName, out version, out crc, out forceLocal);
		}
			
		// With an empty or unknown name the callback runs straight away with an empty handle,
		// before this method returns.
		if(string.IsNullOrEmpty(bundlePath))
		{
			if (!string.IsNullOrEmpty(assetName))
			{
				LoggingManager.LogWarning("Failed to find assetpath for: " + assetName);
			}
			handle = new AssetHandle<T>(null);
			
			if(onLoadCallback != null)
			{
		         onLoadCallback(handle, callbackParam);
			}
			return handle;
		}
		
		IAssetLoader loader = forceLocal ? _resourcesLoader : _loader;
		
		//for editor testing allow any pack to be loaded using the editor asset loader
		if (overrideForceLocal)
		{
			loader = _loader;
		}
		
		Asset asset = null;
		_loadedAssets.TryGetValue(assetName, out asset);
	
		// When the asset is already registered, a new handle is made on it but the load request is
		// still queued. The queue then fires the callback at once if the resource is present.
		if(asset != null)
		{
			handle = new AssetHandle<T>(asset);
		}
		else
		{
			string bundleName = bundlePath;
			if(_manifest.UseBundleHash)
			{
				bundlePath = _manifest.GetHashByBundleName(bundleName);
			}
			
			asset = new Asset(assetName, bundlePath, bundleName, version, crc, loader, _manifest.GetDependenciesForAsset(assetName));
			asset.type = typeof(T);
			
			_loadedAssets[assetName] = asset;
			_loadedAssetList.Add(asset);
		
			handle = new AssetHandle<T>(asset);
		}
		
		AssetLoadQueue.AssetRequest req = _loadQueue.GetRequestObject();
		req.Clear();
		req.asset = asset;
		req.handle = handle;
		req.loader = loader;
		req.loadAll = loadAll;
		req.assetName = assetName;
		SetupReqest(req, forceLocal);
		
		req.callback = (Asset a, string err)=>
		{
			if(!string.IsNullOrEmpty(err) && handle != null)
			{
				handle.error = err;
			}
			if(onLoadCallback != null)
			{
				onLoadCallback(handle, callbackParam);
			}
			req.callback = null;
		};
		
		// The request only goes into the queue after every dependency has reported back through
		// DependencyLoaded.
		handle.readyToLoadCB = ()=>
		{
			_loadQueue.ActivateRequest(req);
			_fetchedAssets.Add(assetName);
		};
		
		if(_useBundles && asset.assetDependencies != null && asset.assetDependencies.Length > 0)
		{
			//Requests a dependency from the asset manager. This will either start the download or get the cached copy
			//Once that request is complete, it will inform the main fetch to load that dependency
			for(int i = 0; i < asset.assetDependencies.Length; ++i)
			{
				// These dependency handles are owned by the parent handle and are released by
				// UnloadDependencies.
				LoadAssetAsync<GameObject>(asset.assetDependencies[i], (AssetHandle<GameObject> depHandle, object param)=>
					{
						handle.DependencyLoaded(depHandle, param);
					});
			}
		}
		else
		{
			//If there are no dependencies, we're ready to load this asset
			handle.readyToLoadCB();
			handle.readyToLoadCB = null;
		}
		
		return handle;
	}
	
	public string GetBundleName(string assetName)
	{
		if(_manifest == null)
		{
			return null;
		}
		return _manifest.GetBundleForAsset(assetName);
	}
	
	public bool AssetExistsInBundle(string assetName)
	{
		return _manifest != null && _manifest.AssetExists(assetName);
	}

	///<summary>
	///Clears all held assets in the system, you really should call this as sanely as possible to keep memory in check
	///</summary>
	public void PurgeCache()
	{
		//The loader should be preventing us from purging assets that are actively in use
		if(_loader != null)
		{
			_loader.Purge();	
		}
		
		// Assets that are still referenced are unloaded here too. Handles that still point to them
		// will then report no resource.
		foreach (KeyValuePair<string, Asset> _pair in _loadedAssets)  
		{  		
			Asset asset = _pair.Value;
			if (asset.loader != null)
			{
				asset.loader.UnloadAsset(asset);
			}
		}
		
		
		_loadedAssets.Clear();
		_loadedAssetList.Clear();
		//Make sure to flush the requests we have marked for deletion
		if(_loader != null)
				_loader.Update();
		if (_resourcesLoader != null)
			_resourcesLoader.Update();
		
		if(_loadQueue != null)
		{
			_loadQueue.Purge();	
		}
			
		//clean up anything that we don't need in memory since we no longer have hard references to any assets
		Resources.UnloadUnusedAssets();
	}
	
	public Dictionary <string, Asset> GetLoadedAssets()
	{
		return null;	
	}

	public void StartDownloadProgressWindow()
	{
		// Restarts tracking of which bundles count toward the progress of the current download
		// window.
		_previouslySeenAssets.Clear();
	}


	public float GetDownloadProgress(out long totalBytes)
	{
		int version = 0;
		uint crc = 0;
		long size = 0;
		bool local;
		string name;
		
		totalBytes = 0;
		
		long bytes = 0;

		_progressScratchList.Clear();
		
		if(!Caching.ready)
		{
			return 0.0f;
		}

		if(_loader != null)
		{
			_loader.GetDownloadProgress(_progressScratchList);
			foreach(KeyValuePair<string, float> step in _progressScratchList)
			{
				string key = step.Key;
				string bundlePath = _manifest.GetBundlePath(key, true, out version, out crc, out size, out local);
				if(!_previouslySeenAssets.Contains(bundlePath))
				{
					_previouslySeenAssets.Add(bundlePath);
				}
			}
			
			//We need to remove anything that's been cleared from our records
			for(int i = 0; i < _previouslySeenAssets.Count; ++i)
			{
				string prev = _previouslySeenAssets[i];
				if(!_progressScratchList.ContainsKey(prev))
				{
					//This is how we know it's downloaded already
					_progressScratchList[prev] = 1.0f;
				}
			}
			//This doesn't clear what we've seen, because we're using the caching system to query
			//Which bundles are downloaded
		
			_loadQueue.GetRequestsInQueue(_progressScratchList);
			
			List<string> namesTabulated = new List<string>();
			foreach(KeyValuePair<string, float> step in _progressScratchList)
			{
				string bundleName = step.Key;
				name = _manifest.GetBundlePath(bundleName, true, out version, out crc, out size, out local);
				// Sizes are counted once per manifest bundle path. For example, 100 bytes at 0.5
				// and 300 bytes at 1.0 give 350 out of 400, which is 0.875.
				if(!namesTabulated.Contains(name))
				{
					totalBytes += size;
					bytes += (long)(size * step.Value);
					namesTabulated.Add(name);
				}
			}
		}
		
		// With nothing to track, totalBytes is 0 and the progress is reported as 0.
		if(totalBytes == 0)
		{
			return 0.0f;
		}
		return Mathf.Clamp01((float)bytes/(float)totalBytes);
	}

	protected bool GetPreloaded(string url, int version)
	{
		return Caching.IsVersionCached(url, version);
	}

	private string GetAssetInfo(string assetName, out int version, out uint crc, out bool forceLocal)
	{
		version = 0;
		crc = 0;
		forceLocal = false;
		
		if(_manifest == null)
		{
			Debug.LogError("No manifest has been loaded for this AssetManager");
			return string.Empty;
		}
		
		if(_loader == null)
		{
			Debug.LogError("The BaseAssetURL must be set before attempting to load assets");
			return string.Empty;
		}
		
		return _manifest.GetResourceLocation(assetName, _useBundles, out version, out crc, out forceLocal);
	}

	private List<string> _previouslySeenAssets = new List<string>();
	public void Update () 
	{
		if(_loadQueue != null)
		{
			_loadQueue.Update(ThrottleLoading, _allowLocalBundles, _panicCallback);
		}
		// Unreferenced assets are freed every frame, so a handle must be taken in the same frame
		// the asset is registered or the asset may be unloaded.
		UnloadAssets();

		if(_loader == null)
		{
			return;
		}

		//MAKE SURE TO UPDATE LOADERS AS LAST THING
		_loader.Update();
		_resourcesLoader.Update();
	}

	private List<Asset> _toRemove = new List<Asset>(10);
	private void UnloadAssets()
	{
		for(int i = 0; i < _loadedAssetList.Count; ++i)
		{
			if(_loadedAssetList[i] != null && _loadedAssetList[i].refCount == 0)
			{
				_toRemove.Add(_loadedAssetList[i]);
			}
		}
		
		for(int i = 0; i < _toRemove.Count; ++i)
		{
			Asset asset = _toRemove[i];
			
			
			GameObject go = asset.resource as GameObject;
			if(go != null)
			{
				MonoBehaviour[] behaviors = go.GetComponents<MonoBehaviour>();
				foreach(var b in behaviors)
				{
					if(b != null)
					{
						// Components on a prefab may declare a parameterless OnAssetUnloaded,
						// which is called through reflection before the asset is unloaded.
						var method =  b.GetType().GetMethod("OnAssetUnloaded", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						if(method != null)
						{
							method.Invoke(b, null);
						}
					}
				}
			}
			
			if(asset.loader != null)
			{
				asset.loader.UnloadAsset(asset);
			}
			_loadedAssetList.Remove(asset);
			_loadedAssets.Remove(asset.assetName);
		}
		
		if(_toRemove.Count > 0)
		{
			_toRemove.Clear(); //Clean it out at least as much as we can
		}
	}

}
