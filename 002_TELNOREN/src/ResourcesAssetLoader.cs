/*
 * Loads assets through Unity's Resources API, with no bundles, downloads or caching. The download
 * callbacks, setup and progress members are no-ops, Downloading is always false, and LoadAsset
 * always invokes its callback with no error even when nothing was found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class ResourcesAssetLoader: IAssetLoader
{
	public ResourcesAssetLoader()
	{
	}

	public string Name { get { return "Resources"; } }
	public bool Downloading { get { return false; } }
	public void AddAssetDownloadCallback(Asset.AssetDownload cb) {}
	public void RemoveAssetDownloadCallback(Asset.AssetDownload cb) {}

	public void AddAssetDownloadedCallback(Asset.AssetDownloaded cb) {}
	public void RemoveAssetDownloadedCallback(Asset.AssetDownloaded cb) {}

	public void AddAssetPoorConnectionCallback(Asset.AssetPoorConnection cb) {}
	public void RemoveAssetPoorConnectionCallback(Asset.AssetPoorConnection cb) {}

	public void Setup(string l) {}
	public void Teardown() {}
	public IEnumerator LoadAsset(Asset asset, bool loadAll, Action<Asset,string> cb, bool preloadOnly = false, bool allowLocalBundles = false )
	{
		asset.loading = true;

		// The asset path is used as a Resources-relative path, and the load is filtered by the
		// asset's type.
		ResourceRequest r = Resources.LoadAsync(asset.assetPath, asset.type); 
		yield return r;

		asset.loading = false;
		asset.resource = r.asset;

		if( cb != null )
			cb(asset,null);
	}

	public void UnloadAsset(Asset asset)
	{
		// GameObjects are not passed to Resources.UnloadAsset; for them only the reference below
		// is dropped.
		if( asset.type != typeof(GameObject) )
			Resources.UnloadAsset(asset.resource);

		asset.resource = null;
	}
	public void Update() {}
	public void Purge() {}
	public void GetDownloadProgress(Dictionary<string,float> foo) {}
}
