/*
 * Loads assets from remote AssetBundles through a BundleCache. LoadAsset is a coroutine: it serves
 * bundles already in the cache, otherwise downloads them with UnityWebRequest under a stall
 * watchdog, then stores and ref-counts them. It then loads the requested object, or only preloads
 * the bundle. Three path-keyed collections track active downloads, which block duplicate requests
 * and feed progress reporting. Setup must run first and Update must be called regularly, so that
 * bundles released through UnloadAsset are actually unloaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Experimental.Networking;

/// <summary>
/// RemoteAssetLoader 
/// </summary>
public class RemoteAssetLoader: IAssetLoader
{
	// This is all done through the cache at the moment
	private BundleCache _cache;

	private Asset.AssetDownload _assetDownloadCallbacks;
	private Asset.AssetDownloaded _assetDownloadedCallbacks;
	private Asset.AssetPoorConnection _assetPoorConnectionCallbacks;
	
	/// <summary>
	/// Asset paths whose download is not satisfied by Unity's version cache; only these appear in
	/// progress reports and in Downloading.
	/// </summary>
	private HashSet<string> _downloadsNotInCache = new HashSet<string>();
	private Dictionary<string,UnityWebRequest> _downloadsInProgress = new Dictionary<string, UnityWebRequest>();
	private Dictionary<string,Asset> _downloadsAssets = new Dictionary<string,Asset>();

	public RemoteAssetLoader()
	{
	}

	public string Name { get { return "Remote"; } }

	public void AddAssetDownloadCallback(Asset.AssetDownload cb) { _assetDownloadCallbacks += cb; }
	public void RemoveAssetDownloadCallback(Asset.AssetDownload cb) { _assetDownloadCallbacks -= cb; }

	public void AddAssetDownloadedCallback(Asset.AssetDownloaded cb) { _assetDownloadedCallbacks += cb; }
	public void RemoveAssetDownloadedCallback(Asset.AssetDownloaded cb) { _assetDownloadedCallbacks -= cb; }

	public void AddAssetPoorConnectionCallback(Asset.AssetPoorConnection cb) { _assetPoorConnectionCallbacks += cb; }
	public void RemoveAssetPoorConnectionCallback(Asset.AssetPoorConnection cb) { _assetPoorConnectionCallbacks -= cb; }

	/// <summary>
	/// True while any download that is not served by Unity's version cache is running.
	/// </summary>
	public bool Downloading { get { return _downloadsNotInCache.Count != 0; } }

	/// <summary>
	/// Fills outList with progress from 0 to 1 for the uncached downloads, keyed by asset path.
	/// </summary>
	public void GetDownloadProgress( Dictionary<string,float> outList )
	{
		outList.Clear();
		foreach( string url in _downloadsNotInCache )
		{
			UnityWebRequest www;
			if( _downloadsInProgress.TryGetValue(url,out www) )
			{
				outList.Add(url,www.downloadProgress);
			}
		}
	}

	/// <summary>
	/// The URL argument is not used here; only the cache is created.
	/// </summary>
	public void Setup( string assetURL )
	{
		_cache = new BundleCache();
		_cache.Setup();
	}

	public void Teardown()
	{
		foreach( KeyValuePair<string,UnityWebRequest> e in _downloadsInProgress )
		{
			UnityWebRequest www = e.Value;
			if( www != null ) www.Dispose();
		}
		_downloadsInProgress.Clear();
		_downloadsAssets.Clear();

		_cache.Teardown();
		_cache = null;
	}

	/// <summary>
	/// Ends silently, without invoking cb, when the asset, its url or the cache is missing. Every
	/// other path invokes cb exactly once or throws.
	/// </summary>
	public IEnumerator LoadAsset(Asset asset, bool loadAll, Action<Asset,string> cb, bool preloadOnly = false, bool allowLocalBundles = false )
	{
		while( !Caching.ready )
		{
			yield return null;
		}

		if( asset == null || asset.url == null || _cache == null )
		{
			yield break;
		}
		asset.loading = true;

		// Wait if we're already trying to load this asset
		while( _downloadsInProgress.ContainsKey(asset.assetPath) )
		{
			yield return TimeCache.WaitForSeconds(0.01f);
		}

		// If the bundle is cached, load from it
		AssetBundle bundle = _cache.GetCachedBundle(asset.assetPath);
		// A cache hit takes a reference up front, so every completed call holds one reference that
		// UnloadAsset must release.
		if( bundle != null )
		{
			_cache.IncRefCount(asset.assetPath);
		}

		if( bundle == null )
		{
			// if the bundle is local, no need for callbacks
			bool assetInCache = true;
			if( !asset.isAssetLocal )
			{
				assetInCache = asset.isInCache;

				if( !assetInCache )
				{
					string message = "Bundle not cached yet: " + asset.url;
					if( !asset.url.EndsWith(asset.bundleName) ) 
					{
						message += " (" + asset.bundleName + ")";
					}
					LoggingManager.Log(message);
					if( _assetDownloadCallbacks != null )
						_assetDownloadCallbacks(asset.assetName);
				}
				else if( preloadOnly )
				{
					asset.loading = false;
					if( cb != null )
						cb(null,null);

					yield break;
				}
			}

			// Downloads with the asset's version and crc 0, so Unity's cache is keyed by url and
			// version, and the using block disposes the request on every exit.
			using( UnityWebRequest www = UnityWebRequest.GetAssetBundle(asset.url, (uint)asset.version, (uint)0) )
			{
				// Track which urls are not in cache, so we can do special progress reporting
				if( !Caching.IsVersionCached(asset.url,asset.version) )
				{
					_downloadsNotInCache.Add(asset.assetPath);
				}

				_downloadsInProgress.Add(asset.assetPath,www);
				_downloadsAssets.Add(asset.assetPath,asset);
				// Waits for the request with a 30-second stall limit and up to 5 stalls before
				// aborting.
				yield return DownloadWithTimeout(asset.assetPath,www,30.0f,5);
				// Tracking is cleared right after the wait, so callers queued on this path resume
				// even when the download failed.
				_downloadsNotInCache.Remove(asset.assetPath);
				_downloadsInProgress.Remove(asset.assetPath);
				_downloadsAssets.Remove(asset.assetPath);

				// State can be notdone, error or done
				bool errored = false;
				if( www.isError || !String.IsNullOrEmpty(www.error) )
				{
					string err = "WWW download had an error:" + www.error + " for asset: " + asset.assetPath + " (" + asset.assetName + ")";
					LoggingManager.LogWarning(err);

					asset.loading = false;
					if( cb != null )
						cb(null,err);

					errored = true;
				}
				else
				{
					DownloadHandlerAssetBundle downloadHandler = www.downloadHandler as DownloadHandlerAssetBundle;
					bundle = downloadHandler.assetBundle;

					if( bundle == null )
					{
						string log = "www.responseCode: " + www.responseCode + "\n" +
							"www.isDone: " + www.isDone + "\n" +
							"www. : " + www.downloadProgress + "\n" +
							"www.downloadBytes " + www.downloadedBytes + "\n" +
							"www.url " + www.url + "\n" +
							"downloadHandler.isDone: " + downloadHandler.isDone + "\n" +
							"asset.assetPath: " + asset.assetPath + "\n" +
							"asset.bundleName: " + asset.bundleName + "\n" +
							"asset.isAssetLocal: " + asset.isAssetLocal + "\n" + 
							"asset.isInCache: " + asset.isInCache + "\n" + 
							"asset.crc: " + asset.crc + "\n" + 
							"asset.version: " + asset.version;

						LoggingManager.Log(log);

						string err = "No bundle was loaded for asset: " + asset.assetPath + " (" + asset.assetName + ")";
						asset.loading = false;
						if( cb != null )
							cb(null,err);

						errored = true;
					}
					else
					{
						// Save the bundle to our cache and increment the refcount
						_cache.Add(asset.assetPath, bundle);
						_cache.IncRefCount(asset.assetPath);
					}
				}

				// need to do callback 
				if( !assetInCache && _assetDownloadedCallbacks != null )
				{
					_assetDownloadedCallbacks(asset.assetName,www.url,www.error);
				}

				if( errored )
				{
					yield break;
				}
			}
		}

		UnityEngine.Object result = null;
		if( bundle == null )
		{
			throw new System.Exception("No bundle was loaded for asset name :" + asset.assetName);
		}
		else if( !preloadOnly )
		{
			// This is no-op if we already have the objects loaded in this bundle
			if( loadAll )
			{
				// Streamed-scene bundles hold no loadable objects, so with loadAll they complete
				// with a null resource.
				bool doLoadAll = !bundle.isStreamedSceneAssetBundle;
				if( doLoadAll )
				{
					AssetBundleRequest r = bundle.LoadAllAssetsAsync();
					yield return r;

					// After all assets are loaded asynchronously, the named one is fetched
					// synchronously from the loaded set.
					result = bundle.LoadAsset(asset.assetName);
				}
			}
			else
			{
				AssetBundleRequest r = bundle.LoadAssetAsync(asset.assetName);
				yield return r;
				result = r.asset;
			}
		}

		asset.loading = false;
		asset.resource = result;

		if( cb != null )
			cb(asset,null);
	}

	/// <summary>
	/// Stall watchdog. The timer resets whenever progress changes; otherwise it counts unscaled
	/// time, so pausing the game does not stretch it.
	/// </summary>
	private IEnumerator DownloadWithTimeout(string assetName,UnityWebRequest www, float timeoutMax, int numMaxTimeouts)
	{
		www.Send();
		int numTimeouts = 0;
		int maxTimeouts = numMaxTimeouts;

		float timeout = 0;
		float maxTimeout = timeoutMax;

		// doesn't protect from spoofing progress to 0, but knocks that down to "almost all the time".
		// Could make it do relative progress, or a combination of absolute and relative.
		float lastProgressDownloaded = 0;

		while( !www.isDone )
		{
			float progressDownloaded = www.downloadProgress;
			if( !Mathf.Approximately(progressDownloaded,lastProgressDownloaded) )
			{
				timeout = 0;
				lastProgressDownloaded = progressDownloaded;
			}
			timeout += Time.unscaledDeltaTime;
			if( timeout > maxTimeout )
			{
				// Example with a 30 s limit and 5 timeouts: a download stuck with no progress logs
				// a timeout and fires the poor-connection callbacks at about 30, 60, 90, 120 and
				// 150 s. It is then aborted on a following frame, since the abort check runs only
				// when no new timeout is counted.
				timeout -= maxTimeout;
				LoggingManager.Log("Time Alive Max reached! " + www.url);
				numTimeouts++;
				if( _assetPoorConnectionCallbacks != null )
				{
					_assetPoorConnectionCallbacks(assetName,www.url);
				}
			}
			else if( numTimeouts == maxTimeouts )
			{
				Debug.LogError("Max Timeouts!!! " + www.url);
				www.Abort();
			}

			yield return null;
		}
	}

	public void UnloadAsset(Asset asset)
	{
		// Only drops the reference; the bundle is unloaded later by Update once its count reaches
		// zero.
		_cache.DecRefCount(asset.assetPath);
	}

	public void Update()
	{
		if( _cache != null ) 
		{
			_cache.Update();
		}
	}

	// remove all downloads in progress
	public void Purge() 
	{
		// Disposes and forgets every in-flight request and clears the uncached set, so Downloading
		// reports false afterwards.
		if( _downloadsInProgress.Count > 0 )
		{
			foreach (KeyValuePair<string,UnityWebRequest> entry in _downloadsInProgress)
			{
				if( entry.Value != null )
					entry.Value.Dispose();
			}
		}

		_downloadsInProgress.Clear();
		_downloadsNotInCache.Clear();
	}
}
