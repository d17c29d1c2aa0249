//------------------------------------------------------------------------------------------------
//  AssetManifest.cs
//
//  This is meant for asset bundles created via the BundleBuilder tool Populated at load
//  time from a asset manifest file.
//------------------------------------------------------------------------------------------------
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Json;



/// <summary>
/// AssetManifest stores data that maps assets that should be packaged in bundles to the bundles
/// themselves.
/// </summary>
public class AssetManifest
{
	public static readonly int undefinedAssetDictionarySize = 10;
	/// <summary>
	/// Short keys read from each entry under the assets section. Populate uses them to read the
	/// version, crc, bundle, path and forced-local flag.
	/// </summary>
	public static readonly string fieldNameVersion = "v";
	public static readonly string fieldNameCrc = "c";
	public static readonly string fieldNameBundle = "b";
	public static readonly string fieldNamePath = "p";
	public static readonly string fieldNameForcedLocal = "l";

	/// <summary>
	/// Keys read from each object under the bundles section by ReadEntriesFromStream.
	/// </summary>
	public static readonly string bundleFieldNameHash = "hash";
	public static readonly string bundleFieldNameBytes = "bytes";
	public static readonly string bundleFieldNameMainAsset = "mainAsset";
	public static readonly string bundleFieldNameDependencies = "dependencies";
	public static readonly string bundleFieldNameCRC = "crc";

	/// <summary>
	/// Top-level section names in the manifest JSON: the raw per-asset table, the revision number
	/// and the bundle map.
	/// </summary>
	public static readonly string subsectionNameAssets = "assets";
	public static readonly string subsectionNameRevision = "revision";
	public static readonly string subsectionBundleMap = "bundles";

	private bool _silentMode;

	// Hash table containing lookups to different assets.
	private Dictionary<string,AssetData> _assets;

	// Raw (unparsed) representations of lookup table
	private Json.Value _assetsRaw;

	// For mapping from bundle name to asset name and backwards again.
	private Dictionary<string,BundleInfo> _bundleToAsset;

	private int _revision;

	/// <summary>
	/// Recycles AssetData objects. Teardown returns them after Initialize and
	/// LoadEntryIntoDictionary takes them out again, so reloading reuses instances rather than
	/// allocating new ones.
	/// </summary>
	private GenericPool<AssetData> _assetDataPool;

	public AssetManifest()
	{
		// _assets stays null until a stream has been read, and the public lookups that check it
		// treat null as not loaded.
		_assets = null;
		_assetDataPool = new GenericPool<AssetData>(MakeNewAssetData);
	}

	public int Revision { get { return _revision; } }
	public bool UseBundleHash { get; set; }

	/// <summary>
	/// One asset entry, built from the raw JSON the first time that asset is queried and then kept
	/// in _assets until Teardown.
	/// </summary>
	public class AssetData
	{
		public string assetName;
		public int version;
		public uint crc;
		public string bundleName;
		public string localPath;
		public bool forcedLocal;

		public AssetData()
		{
		}

		public void Initialize()
		{
			assetName = string.Empty;
			version = 0;
			crc = 0;
			bundleName = string.Empty;
			localPath = string.Empty;
			forcedLocal = false;
		}

		/// <summary>
		/// Field-by-field equality: all six fields must match for the result to be true.
		/// </summary>
		public bool IsEqual(AssetData other)
		{
			if( assetName.CompareTo(other.assetName) != 0 ) return false;
			if( bundleName.CompareTo(other.bundleName) != 0 ) return false;
			if( localPath.CompareTo(other.localPath) != 0 ) return false;
			if( version != other.version ) return false;
			if( crc != other.crc ) return false;
			if( forcedLocal != other.forcedLocal ) return false;
			return true;
		}

		public void Populate( string name, Json.Value v )
		{
			assetName = name;
			version = v[AssetManifest.fieldNameVersion].AsInt;
			// The crc is read as a long and narrowed to uint, so a JSON value anywhere in the
			// unsigned 32-bit range keeps its bits.
			crc = (uint)v[AssetManifest.fieldNameCrc].AsLong;

			// Some assets may not exist in an asset bundle (sfx, fonts)
			bundleName = v[AssetManifest.fieldNameBundle].AsString;
			localPath = v[AssetManifest.fieldNamePath].AsString;
			forcedLocal = v[AssetManifest.fieldNameForcedLocal].AsBoolean;
		}
	}

	/// <summary>
	/// Per-bundle record from the bundles section. dependencies holds bundle names, while
	/// mainAssetDependencies is the same list translated to main-asset names, filled on first
	/// request by GetDependenciesForAsset.
	/// </summary>
	public class BundleInfo
	{
		public string bundleName;
		public string mainAsset;
		public string hash;
		public long bytes;
		public uint crc;
		public string[] dependencies;

		public string[] mainAssetDependencies;
	}

	public bool SilentMode
	{
		get
		{
			return _silentMode;
		}
		set
		{
			_silentMode = value;
		}
	}

	/// <summary>
	/// Returns false without reading anything when the file is missing; otherwise it returns the
	/// result of LoadFromStream, and the using block closes the file either way.
	/// </summary>
	public bool Load( string manifestFilePath )
	{
		// We will load any raw files directly.
		bool success = false;
		if ( File.Exists(manifestFilePath) )
		{
			using ( Stream dataStreamRaw = new BufferedStream(new FileStream(manifestFilePath, FileMode.Open, FileAccess.Read)) )
				success = LoadFromStream(dataStreamRaw);
		}
		return success;
	}

	/// <summary>
	/// Resets each materialized entry and returns it to the pool, then drops the bundle map and the
	/// raw table.
	/// </summary>
	public void Teardown()
	{
		if (_assets != null)
		{
			foreach( AssetData asset in _assets.Values )
			{
				asset.Initialize();
				_assetDataPool.PutObject( asset );
			}
			_assets.Clear();
		}
		_bundleToAsset = null;
		_assetsRaw = null;
	}

	/// <summary>
	/// Old state is cleared first because entries cached in _assets belong to the previous
	/// manifest. The result is true whenever parsing does not throw.
	/// </summary>
	public bool LoadFromStream(Stream stream)
	{
		Teardown();

		_bundleToAsset = new Dictionary<string,BundleInfo>();
		bool success = false;

		ReadEntriesFromStream(stream);
		success = true;

		return success;
	}

	/// <summary>
	/// Resolves an asset to either its bundle name or its local path. It also fills version, the
	/// bundle's crc (0 when the bundle is not in the map) and the forced-local flag, and returns
	/// null when the asset is unknown or nothing is loaded.
	/// </summary>
	public string GetResourceLocation(string assetName, bool useBundles, out int version, out uint crc, out bool forcedLocal)
	{
		version = 0;
		crc = 0;
		forcedLocal = false;

		string loc = null;

		if ( _assets == null )
		{
			Debug.LogWarning("Attempting to get asset resource location before AssetManifest has been loaded");
			return null;
		}

		AssetData data = TryGetData(assetName);

		if ( data != null )
		{
			// Normalize assets so they are all just file paths
			if ( useBundles )
			{
				loc = data.bundleName;
			}
			else
			{
				loc = data.localPath;
			}

			version = data.version;

			// Set the crc if we know it
			BundleInfo info = null;
			// The crc lookup runs even when useBundles is false, so local-path callers still get
			// the bundle's crc.
			if( _bundleToAsset.TryGetValue(data.bundleName,out info) )
			{
				crc = info.crc;
			}

			forcedLocal = data.forcedLocal;

			// Chomp off the leading Resources/ hardcoded
			if( forcedLocal )
			{
				loc = FileUtils.MakeFilePath(data.localPath,data.assetName);

				// need to chomp off the Resources/ for things to work
				string resourcesStr = "Resources/";
				int resourcesDirIndex = loc.IndexOf(resourcesStr);
				if( resourcesDirIndex >= 0 )
					loc = loc.Substring(resourcesDirIndex + resourcesStr.Length);
			}
		}
		else
		{
			// Allow us to suppress these warnings
			if ( !_silentMode )
			{
				Debug.LogWarning("No resource location exists for asset named: " + assetName);
			}
		}
		return loc;
	}

	/// <summary>
	/// Returns the main-asset names of the bundles this asset's bundle depends on, or null when the
	/// asset or its bundle is unknown.
	/// </summary>
	public string[] GetDependenciesForAsset(string assetName)
	{
		string[] retVal = null;
		AssetData data = TryGetData(assetName);
		BundleInfo info = null;
		if ( data != null )
		{
			if( _bundleToAsset.TryGetValue(data.bundleName,out info) )
			{
				// Here we're doing a little magic: The manifest file stores a list of dependencies in terms of the bundleName,
				// however asset manifest provides dependencies in terms of mainAsset.  Before returning we need to convert
				// from one to the other.  Note: We cache the results
				// (flyweight pattern)
				if ( info.mainAssetDependencies == null )
				{
					List<string> maDeps = new List<string>();
					// Example: bundle A lists ["B","C"], B's main asset is "hero" and C is not in
					// the map. The result is ["hero"], because unknown dependency bundles are
					// dropped and not kept as null entries.
					for (int i=0; i<info.dependencies.Length; i++)
					{
						BundleInfo depBundle;
						if (_bundleToAsset.TryGetValue(info.dependencies[i], out depBundle))
						{
							maDeps.Add(depBundle.mainAsset);
						}
					}
					// Save out a copy for next time
					info.mainAssetDependencies = maDeps.ToArray();
				}
				retVal = info.mainAssetDependencies;
			}
		}

		return retVal;
	}

	/// <summary>
	/// Returns the bundle-name list held by the BundleInfo itself, not a new array; null for an
	/// unknown bundle.
	/// </summary>
	public string[] GetBundleDependenciesForBundle(string bundleName)
	{
		string[] retVal = null;
		BundleInfo info = null;
		if( _bundleToAsset.TryGetValue(bundleName,out info) )
		{
			retVal = info.dependencies;
		}

		return retVal;

	}

	/// <summary>
	/// True only when the manifest is loaded and the entry has a non-empty bundle name. Entries
	/// that exist but have no bundle count as missing.
	/// </summary>
	public bool AssetExists(string assetName)
	{
		// Handle case of released assets
		if (string.IsNullOrEmpty(assetName))
		{
			return false;
		}

		// If the AssetManifest hasn't been loaded yet
		if ( _assets == null )
		{
			return false;
		}

		AssetData data = TryGetData(assetName);
		if ( data == null )
		{
			return false;
		}

		// If the bundle is empty, it doesn't exist in this runtime.
		return !string.IsNullOrEmpty(data.bundleName);
	}

	public string GetBundleForAsset(string assetName)
	{
		string bundle = null;

		if ( _assets == null )
		{
			Debug.LogWarning("Attempting to get asset bundle before AssetManifest has been loaded");
			return null;
		}

		AssetData data = TryGetData(assetName);

		if ( data != null )
		{
			bundle = data.bundleName;
		}
		else
		{
			// Allow us to suppress these warnings
			if ( !_silentMode )
			{
				Debug.LogWarning("No bundle exists for asset named: " + assetName);
			}
		}

		return bundle;
	}

	/// <summary>
	/// Like GetBundleForAsset but without the loaded check or the warning; it also reports the
	/// bundle's crc when the bundle map has it.
	/// </summary>
	public string GetBundleName(string assetName, out uint crc, out int version)
	{
		crc = 0;
		version = 0;
		string bundle = null;

		AssetData data = TryGetData(assetName);

		if ( data != null )
		{
			bundle = data.bundleName;
			BundleInfo info = null;
			if( _bundleToAsset.TryGetValue(bundle,out info) )
			{
				crc = info.crc;
			}
		}

		return bundle;
	}

	/// <summary>
	/// Maps a bundle name back to the asset it was built around; returns null for an unknown
	/// bundle.
	/// </summary>
	public string GetBundleMainAssetName(string bundleName)
	{
		BundleInfo info = null;
		string assetName = null;

		if ( _bundleToAsset.TryGetValue(bundleName, out info) )
		{
			assetName = info.mainAsset;
		}

		return assetName;
	}

	// Pops in the correct "Data" from the raw lookup tables
	private AssetData TryGetData(string assetName)
	{
		AssetData data;
		if ( !_assets.TryGetValue(assetName, out data) )
		{
			Json.Value v = _assetsRaw[assetName];
			if ( !v.IsNull )
			{
				data = LoadEntryIntoDictionary(assetName, v);
			}
		}
		return data;
	}

	/// <summary>
	/// Falls back to returning the name itself when the bundle is not in the map.
	/// </summary>
	public string GetHashByBundleName(string bundleName)
	{
		BundleInfo info = null;
		if( _bundleToAsset.TryGetValue(bundleName,out info) )
		{
			return info.hash;
		}
		return bundleName;
	}

	// Figure out what bundle path to use given an asset structure and current listing of manifests
	public string GetBundlePath(string bundleName, bool useBundles, out int version, out uint crc, out long size, out bool forcedLocal)
	{
		string bundlePath = null;
		version = 0;
		crc = 0;
		size = 0;
		forcedLocal = false;

		if ( _assets == null )
		{
			Debug.LogWarning("Attempting to get asset bundle before AssetManifest has been loaded");
			return null;
		}

		DebugUtils.Assert(bundleName != null, "BundleName can't be null");

		BundleInfo info = null;
		//if directly find the bundlePath failed
		if (!_bundleToAsset.TryGetValue(bundleName, out info))
		{
			//find the bundlePath by hashName
			foreach (KeyValuePair<string, BundleInfo> item in _bundleToAsset)
			{
				if (bundleName == item.Value.hash)
				{
					info = item.Value;
					break;
				}
			}
		}
		// Version, path and forced-local flag come from the bundle's main-asset entry. Size is set
		// from the bundle even when that entry is missing, in which case the path stays null and
		// the warning below fires.
		if (info != null)
		{
			string assetName = info.mainAsset;
			AssetData data = TryGetData(assetName);
			if ( data != null )
			{
				// Example: with useBundles and UseBundleHash both set and hash "ab12", the path is
				// "ab12". With an empty hash it is the bundle name, and with useBundles false it
				// is the asset's local path.
				bool shouldUseBundleHash = (UseBundleHash && !string.IsNullOrEmpty(info.hash));
				version = data.version;
				bundlePath = (useBundles) ? ((shouldUseBundleHash) ? info.hash : data.bundleName) : data.localPath;
				crc = info.crc;
				forcedLocal = data.forcedLocal;
			}
			size = info.bytes;
		}

		if ( string.IsNullOrEmpty(bundlePath) && !_silentMode )
		{
			Debug.LogWarning("No bundle exists named: " + bundleName);
		}

		return bundlePath;
	}

	// Looping over data and storing it for later processing
	private void ReadEntriesFromStream(Stream stream)
	{
		// Parses the whole manifest in one pass but converts only the bundle map eagerly; asset
		// entries stay as JSON until TryGetData needs them.
		Json.Value root = Json.Compiler.Parse(stream, 0u);

		// Raw representations of assets
		_assetsRaw = root[subsectionNameAssets];

		// Process the bundle mappings
		Json.Value bundleMap = root[subsectionBundleMap];
		bundleMap.ForeachObject((string n, Json.Value v) => {
			BundleInfo info = new BundleInfo();
			info.bundleName = n;
			info.hash = v[bundleFieldNameHash].AsString;
			info.bytes = v[bundleFieldNameBytes].AsLong;
			info.crc = (uint)v[bundleFieldNameCRC].AsLong;
			info.mainAsset = v[bundleFieldNameMainAsset].AsString;

			// Extract the dependencies list into a string array
			List<string> deps = new List<string>();
			// A bundle without a dependencies key gets an empty array, never null, which the loop
			// in GetDependenciesForAsset relies on.
			if (!v[bundleFieldNameDependencies].IsNull)
			{
				v[bundleFieldNameDependencies].ForeachArray((int i, Json.Value vv) => {
					deps.Add(vv.AsString);
				});
			}
			info.dependencies = deps.ToArray();
			info.mainAssetDependencies = null;
			
			// Indexer assignment, so a repeated bundle name keeps the last record instead of
			// throwing.
			_bundleToAsset[info.bundleName] = info;
		});

		// Create dictionary for holding eventual results of queries
		_assets = new Dictionary<string,AssetData>(_assetsRaw.Size);

		// Extract the revision
		_revision = root[subsectionNameRevision].AsInt;
	}

	/// <summary>
	/// Takes a pooled instance, fills it from the JSON entry and stores it under the given name.
	/// </summary>
	private AssetData LoadEntryIntoDictionary(string name, Json.Value entry)
	{
		AssetData data = _assetDataPool.GetObject();
		data.Populate(name,entry);

		_assets[data.assetName] = data;
		return data;
	}

	/// <summary>
	/// Pool factory; new instances start with empty strings, so IsEqual and the lookups never see
	/// null fields before Populate.
	/// </summary>
	private AssetData MakeNewAssetData() { AssetData result = new AssetData(); result.Initialize(); return result; }
}
