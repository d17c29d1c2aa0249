using UnityEngine;
using System;

///<summary>
///Underlying wrapper of all asset information.
///</summary> 
public class Asset
{
	public Type type = null;
	public UnityEngine.Object resource = null;
	
	//Loading state
	public bool loading = false; 

	/// <summary>
	/// The number of live AssetHandles and other holders. At zero the AssetManager unloads the
	/// asset on its next Update.
	/// </summary>
	public int refCount = 0;

	public delegate void AssetDownload(string assetName);
	public delegate void AssetDownloaded(string assetName, string url, string error);
	public delegate void AssetPoorConnection(string assetName, string url);

	///<summary>
	///This represents an asset in the cache.<br />
	///This contains all the meta data needed to locate and load the asset from the asset manager
	///as well as the cached copy of the asset data.
	///</summary>
	///<param name = "assetName">
	///The asset key in the asset manifest
	///</param>
	///<param name = "assetPath">
	///The resource location of this asset from the manifest. Will be an asset bundle name if using asset bundles
	///will be an hash string if using bundle hashing or the file name in the resouces folder if not using asset bundles
	///</param>
	///<param name = "bundleName">
	///The name of the bundle this asset is in (if using asset bundles)
	///</param>
	///<param name = "version">
	///The version of the asset bundle this asset is in (if using asset bundles)
	///</param>
	///<param name = "crc">
	///The crc of the assetbundle that this asset is in used for a file integrity check. Unitys cache will also check
	///the crc of the assetbundle since you pass it when you request the version of a bundle
	///If 0, no crc used.
	///</param>
	///<param name = "loader">
	///The AssetLoader that this asset uses to attempt to load its resource. Can be either an asset loader that pulls assets
	///from the bundle or one that pulls assets out of the resource folder.
	///</param>
	///<param name = "dependencies">
	///Only used if assets are being loaded from a bundle. The other assets in that bundle that this
	///asset depends on.
	///</param>
	public Asset(string assetName, string assetPath, string bundleName, int version, uint crc, IAssetLoader loader, string[] dependencies) 
	{
		DebugUtils.Assert(assetPath != null, "Null asset path given to asset manager for asset: ", assetName);
		
		this.assetName = assetName;
		this.assetPath = assetPath;
		this.bundleName = bundleName;
		this.version = version;
		this.crc = crc;
		this.loader = loader;
		loading = false;
		
		assetDependencies = dependencies;
	}

	///<summary>
	///An ID to look up this asset in the asset manifest
	///</summary>
	public string assetName
	{
		get;
		private set;
	}

	///<summary>
	///The external location this asset will be loaded from. Either an asset bundle or in the resource folder.
	///</summary>
	public string assetPath
	{ 
		get; 
		private set; 
	}
	///<summary>
	///The name of the bundle this asset is in, if using asset bundles and resource location is a bundle name.
	///</summary>
	public string bundleName
	{ 
		get;
		private set; 
	}
	public string url
	{ 
		get;
		set;
	}
	///<summary>
	///Version of the asset bundle this asset is in, if using asset bundles.
	///</summary>
	public int version 
	{ 
		get; 
		private set;
	}

	///<summary>
	///Check sum of the asset bundle that this asset is in (if using asset bundles)
	///</summary>
	public uint crc 
	{ 
		get; 
		private set;
	}

	///<summary>
	///The loader this asset will use to get its information
	///</summary>
	public IAssetLoader loader 
	{ 
		get; 
		private set;
	}

	public bool isAssetLocal
	{
		get;
		set;
	}

	///<summary>
	///True if this asset is in the Unity asset cache
	///</summary>
	public bool isInCache 
	{ 
		get 
		{
			// Depends on url, which the AssetManager sets. Until then the cache lookup gets a null
			// URL.
			return UnityEngine.Caching.IsVersionCached(url, version);
		} 
	}

	///<summary>
	///An array of other assets this asset requires to be loaded to exist
	///</summary>
	public string[] assetDependencies 
	{ 
		get; 
		set;
	}

	///<summary>
	///Adds a reference to this asset<br />
	///While this is referenced, it is irreversibly held in the asset cached.
	///</summary>
	public void Ref()
	{
		refCount++;
	}

	///<summary>
	///Removes a reference to this asset<br />
	///Asset can be safely removed from the cache if there is 0 references
	///</summary>
	public void Unref()
	{
		// Unref on zero asserts and then clamps, so refCount never goes below zero.
		DebugUtils.Assert(refCount > 0, "Unreffing an asset that has 0 ref count");
		refCount--;
		if(refCount < 0)
		{
			refCount = 0; //Just for safety
		}
	}
}
