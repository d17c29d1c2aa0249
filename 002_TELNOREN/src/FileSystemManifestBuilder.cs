/*
 * Builds the manifest from the bundle definitions held in memory instead of from built bundle
 * files, and reports the fixed version "Editor". Each BundleInfo with at least one asset produces
 * one bundle-map entry plus one per-asset entry. An asset or bundle takes its version, crc and
 * related fields from earlier manifest JSON when an entry exists there; otherwise the asset's
 * version and crc are 0. Differences from the old data are collected as messages that only decide
 * whether a rewrite notice is logged.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;


public class FileSystemManifestBuilder : ManifestBuilder
{
	protected override string OnGetManifestVersion(string targetBundlePath)
	{
		string manifestVersion = "Editor";

		return manifestVersion;
	}
	
	protected override Json.Value OnBuildManifest(string versionedBundlesDir, string targetBundlePath, List<BundleInfo> allBundleInfos)
	{
		List<string> allAssetNames = new List<string>();

		Json.Value rootJson = Json.Factory.CreateObject();

		Json.Value bundleJsonObj = Json.Factory.CreateObject();
		Json.Value nameAssetJsonObj = Json.Factory.CreateObject();
		
		rootJson[AssetManifest.subsectionBundleMap] = bundleJsonObj;
		rootJson[AssetManifest.subsectionNameAssets] = nameAssetJsonObj;

		Json.Value oldAssetBundleJson	= Json.Factory.CreateObject();
		Json.Value oldBundleJsonObj 	= Json.Factory.CreateObject();

		List<string> debugMessages = new List<string>();
		 
		foreach(var info in allBundleInfos)
		{
			// NOTE: We don't do anything with the empty bundles because they can't be loaded
			if(info.containedAssets.Count == 0)
			{
				continue;
			}
			
			BundleInfo currInfo = new BundleInfo();
			
			foreach(AssetPathPair assetPathPair in info.containedAssets)
			{
				FileInfo localAssetFileInfo		= new FileInfo(assetPathPair.path);
				
				string localAssetDirName		= localAssetFileInfo.DirectoryName.Replace("\\", "/");
				
				AssetManifest.AssetData assetData	= new AssetManifest.AssetData();
				AssetManifest.AssetData oldAssetData = new AssetManifest.AssetData();
				
				assetData.assetName				= assetPathPair.name;
				assetData.bundleName			= info.bundleName;
				assetData.forcedLocal			= info.forceLocal;
				// Backslashes are normalized first so the Assets path prefix can be stripped, e.g.
				// "<dataPath>/UI/Icons" becomes "UI/Icons".
				assetData.localPath             = FileUtils.TrimExtension(localAssetDirName.Replace(Application.dataPath + "/", string.Empty));
				
				// A duplicate name only warns; the later asset replaces the earlier entry in the
				// per-asset map, because both use the name as key.
				if(allAssetNames.Contains(assetData.assetName))
				{
					Debug.LogWarning("Duplicate asset named: " + assetData.assetName);
				}
				allAssetNames.Add(assetData.assetName);

				assetData.version		= 0;
				assetData.crc			= 0;
				
				bool missingAssetFlag = false;

				// An entry found in the old asset JSON supplies version and crc; otherwise both
				// stay 0.
				if(!oldAssetBundleJson[assetData.assetName].IsNull)
				{
					Json.Value oldValues		= oldAssetBundleJson[assetData.assetName];
					
					oldAssetData.Populate(assetPathPair.name, oldValues);
					
					assetData.version = oldAssetData.version;
					assetData.crc = oldAssetData.crc;
				}
				else
				{
					// NOTE: No old manifest exists at all.
					// No messages are logged in this case as a new tower defense project would
					// log a crapton of debug text
					missingAssetFlag = true;

					if(oldAssetBundleJson.IsEmpty == false) 
					{
						// Has old manifest, but the asset is missing
						debugMessages.Add("New asset: " + assetData.assetName);
					}
				}
				
				// A "Modified" message is added only for assets that had an old entry and now
				// differ from it.
				if(assetData.IsEqual(oldAssetData) == false &&
				   missingAssetFlag == false)
				{
					debugMessages.Add("Modified asset: " + assetData.assetName);
				}
				
				// mainAsset is overwritten for each asset, so it ends up as the last asset in
				// containedAssets.
				info.mainAsset = assetData.assetName;
				nameAssetJsonObj[assetData.assetName] = _CreateAssetJsonForManifestEntry(assetData);
			}
			
			bool missingBundleFlag = false;

			if(!oldBundleJsonObj[info.bundleName].IsNull)
			{
				// Is an object
				Json.Value oldBundleData = oldBundleJsonObj[info.bundleName];
				
				// currInfo holds the old bundle values for the comparison below, while the same
				// old crc, bytes, hash and dependencies are also copied into info so they are
				// written back unchanged. Dependencies are appended to any already in info and
				// then sorted.
				currInfo.Parse(info.bundleName, oldBundleData);

				info.crc = oldBundleData[AssetManifest.bundleFieldNameCRC].AsLong;
				info.bytes = oldBundleData[AssetManifest.bundleFieldNameBytes].AsInt; 
				info.hash = oldBundleData[AssetManifest.bundleFieldNameHash].AsString;
				oldBundleData[AssetManifest.bundleFieldNameDependencies].ForeachArray((i, v) => 
				{
					info.dependencies.Add(v.AsString);
				});
                info.dependencies.Sort();
			}
			else
			{
				missingBundleFlag = true;

				debugMessages.Add("New bundle: " + info.bundleName);
			}
			
			// The comparison ignores dependency order, and a new bundle never counts as modified.
			if(info.IsEqual(currInfo) == false &&
				missingBundleFlag == false)
			{
				debugMessages.Add("Modified bundle: " + info.bundleName);
			}
			
			_CreateBundleJsonForBundleInfo(bundleJsonObj, info);
		}
		
		// The messages are not printed; their count only triggers one summary line.
		if(debugMessages.Count > 0)
		{
			Debug.Log ("[DATA PIPELINE]: Rewriting asset manifest based on files on disk");
		}

		return rootJson;
	}
		
}
