/*
 * Named asset loader, set up with an asset URL and torn down when finished. Paired add and remove
 * methods register download, downloaded and poor-connection callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public interface IAssetLoader
{
	string Name
	{
		get;
	}

	bool Downloading
	{
		get;
	}

	void AddAssetDownloadCallback(Asset.AssetDownload cb);

	void RemoveAssetDownloadCallback(Asset.AssetDownload cb);

	void AddAssetDownloadedCallback(Asset.AssetDownloaded cb);

	void RemoveAssetDownloadedCallback(Asset.AssetDownloaded cb);

	void AddAssetPoorConnectionCallback(Asset.AssetPoorConnection cb);

	void RemoveAssetPoorConnectionCallback(Asset.AssetPoorConnection cb);

	/// <summary>
	/// Fills a dictionary supplied by the caller with float progress values keyed by string.
	/// </summary>
	void GetDownloadProgress(Dictionary<string, float> outList);

	void Setup(string assetURL);

	void Teardown();

	/// <summary>
	/// Returns an IEnumerator, so it can run as a coroutine. Results reach cb as the asset plus a
	/// string. preloadOnly and allowLocalBundles both default to false.
	/// </summary>
	IEnumerator LoadAsset(Asset asset, bool loadAll, Action<Asset, string> cb, bool preloadOnly = false, bool allowLocalBundles = false);

	void UnloadAsset(Asset asset);

	void Purge();

	void Update();
}
