/*
 * Queues asset load requests, starts each one as a loader coroutine on a helper MonoBehaviour, and
 * recycles request objects through a pool. A caller takes a request from GetRequestObject, fills
 * it in, then hands it to ActivateRequest. Update, called repeatedly, starts the queued requests
 * whose asset is not already loading. Each request's completion lambda fires its callback and then
 * returns the request to the pool. Setup must supply the helper first, or ProcessRequest starts
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.Reflection;

///<summary>
///An internal class for queueing asset loads stored by the asset manager
///</summary>
public class AssetLoadQueue
{
	/// <summary>
	/// Cap on running bundle downloads, checked against _loadingRoutines only when Update is asked
	/// to throttle.
	/// </summary>
	private int _maxAsyncRoutines = 1; 
	
	/// <summary>
	/// Raised in ProcessRequest for each request with a bundle path, and lowered, never below zero,
	/// when that request's loader reports back.
	/// </summary>
	private int _loadingRoutines = 0; 
	private List<AssetRequest> _loadQueue = new List<AssetRequest>(); 
	/// <summary>
	/// Holds every request handed out by GetRequestObject until it completes, so it includes
	/// requests still waiting in _loadQueue.
	/// </summary>
	private List <AssetRequest> _activeRequests = new List<AssetRequest>();
	private MonoBehaviour _loadingHelper = null;
	
	private GenericPool<AssetRequest> _assetRequestPool = new GenericPool<AssetRequest>(() => {return new AssetRequest(); });
	/// <summary>
	/// Collects the requests Update started, so they are removed only after the indexed loop over
	/// _loadQueue ends.
	/// </summary>
	private List<AssetRequest> _tempList = new List<AssetRequest>();


	public class AssetRequest
	{
		public string assetName = null;
		public System.Action<Asset, string> callback = null;
		public object callbackParam = null;
		public bool loadAll = false;
		public bool downloadOnly = false;
		public IAssetHandle handle = null;
		public IAssetLoader loader = null;
		public Asset asset = null;
		public string bundlePath = null;
		public uint crc = 0;
		public int version = 0;
		public bool isDownloading = false;
		public string Description
		{
			get
			{
				StringBuilder desc = new StringBuilder();
				desc.Append("AssetName: " + assetName+"\n");
				desc.Append("Callback: " + (callback == null ? "null" : callback.ToString()) + "\n");
				desc.Append("LoadAll: "  + loadAll.ToString()+"\n");
				desc.Append("DownloadOnly: " + downloadOnly.ToString()+"\n");
				return desc.ToString();
			}
		}
		
		public void Clear()
		{
			assetName = null;
			callback = null;
			loadAll = false;
			downloadOnly = false;
			handle = null;
			loader = null;
			asset = null;
			bundlePath = null;
			isDownloading = false;
		}
	}

	public void Setup(MonoBehaviour loadingHelper, int maxAsyncLoads)
	{
		_loadingHelper = loadingHelper;
		_maxAsyncRoutines = maxAsyncLoads;
	}
	
	///<summary>
	///Just tearsdown references
	///</summary>
	public void Teardown()
	{
		_loadingHelper = null;
	}
	
	/// <summary>
	/// The request is tracked as active at once, before ActivateRequest queues it, so
	/// GetRequestsInQueue already sees it.
	/// </summary>
	public AssetRequest GetRequestObject()
	{
		AssetRequest r = _assetRequestPool.GetObject();
		_activeRequests.Add(r);
		return r;
	}
	
	public void ActivateRequest(AssetRequest r)
	{
		_loadQueue.Add(r);
	}
	
	public void Purge()
	{
		_assetRequestPool.Drain();
	}

	///<summary>
	///This method populates 'progressScratchlist' with the asset bundle names that have requests
	///in this load queue. The float in the hash is the initial progress for that request. 
	///</summary>
	public void GetRequestsInQueue(Dictionary<string, float> progressScratchList)
	{
		for(int i = 0; i < _activeRequests.Count; ++i)
		{
			AssetRequest req = _activeRequests[i];
			// Only uncached, non-local requests with a bundle path are added at 0; an entry the
			// caller already set, such as 0.5 from the loader, keeps its value.
			bool inCache = (req.asset.isInCache || req.asset.isInCache);
			if(!inCache && !req.asset.isAssetLocal && !string.IsNullOrEmpty(req.bundlePath) && !progressScratchList.ContainsKey(req.bundlePath))
			{
				progressScratchList[req.bundlePath] = 0.0f;
			}
		}
	}
	
	public void Update(bool throttleLoading, bool allowLocalBundles, System.Action<string> panicCallback)
	{
		for(int i = 0; i < _loadQueue.Count; ++i)
		{
			// The check runs before each start with a strict comparison: with a cap of 1 and
			// nothing running, bundle requests start at counts 0 and 1, and the next one waits.
			if(throttleLoading && _loadingRoutines > _maxAsyncRoutines)
			{
				break; //We're throttling assets, so cap our level of intensity
			}
			
			AssetRequest req = _loadQueue[i];
			// A request whose asset is already loading stays queued for a later Update; every
			// other request is removed, whatever ProcessRequest did with it.
			if(!req.asset.loading)
			{
				ProcessRequest(req, allowLocalBundles, panicCallback);
			
				_tempList.Add(req); 
			}
		}
		
		for(int i = 0; i < _tempList.Count; ++i)
		{
			_loadQueue.Remove(_tempList[i]);
		}
		_tempList.Clear();
	}
	
	private void ProcessRequest(AssetRequest req, bool allowLocalBundles, System.Action<string> panicCallback)
	{
		if(req == null)
		{
			return;
		}
		//If we have already preloaded this asset, just fire the callback
		if(req.asset == null || req.asset.resource != null)
		{
			if(req.callback != null)
			{
				req.callback(req.asset, null);
			}
			_activeRequests.Remove(req);
			_assetRequestPool.PutObject(req);
			
			return;
		}
	
		if(_loadingHelper == null)
		{
			return; //Just nothing to do here
		}
		
		req.isDownloading = false;
		// isDownloading records whether this request raised the counter, so the completion lambda
		// lowers it only in that case.
		if(!string.IsNullOrEmpty(req.bundlePath))
		{
			req.isDownloading = true;
			_loadingRoutines++;
		}
		
		_loadingHelper.StartCoroutine(req.loader.LoadAsset(req.asset, req.loadAll, 
			(Asset h, string err)=>
			{
				if(!string.IsNullOrEmpty(err) && panicCallback != null)
				{
					panicCallback(err);
				}
			
				if(req.isDownloading)
				{
					_loadingRoutines = Mathf.Max(0, _loadingRoutines - 1); //Decrement load counter
				}
				
				if(h != null)
				{
					// If the resource is a GameObject, any MonoBehaviour on it that has an
					// OnAssetLoaded method, public or not, is called through reflection with no
					// arguments; UnloadAssets in AssetManager does the same with OnAssetUnloaded.
					GameObject o = h.resource as GameObject;
					if(o != null)
					{
						MonoBehaviour[] behaviors = o.GetComponents<MonoBehaviour>();
						foreach(MonoBehaviour b in behaviors)
						{
							if(b != null)
							{
								MethodInfo method =  b.GetType().GetMethod("OnAssetLoaded", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
								if(method != null)
								{
									method.Invoke(b, null);
								}
							}
						}
					}
				}
				
				if(req.callback != null)
				{
					req.callback(req.asset, err); //Fire callback
				}
				
				// The request is recycled only after its callback, so the callback can still read
				// its fields.
				_activeRequests.Remove(req);
				_assetRequestPool.PutObject(req);
			}, req.downloadOnly, allowLocalBundles));
	}
}
