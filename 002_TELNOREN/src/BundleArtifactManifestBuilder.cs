/*
 * Builds the asset manifest and its version string from bundles already built on disk, reading the
 * .manifest text file written next to each bundle. OnGetManifestVersion starts at the root
 * manifest named after the target folder, gathers every listed bundle and dependency, and hashes
 * their CRCs into one SHA1 version. OnBuildManifest instead crawls all folders for .manifest
 * files, pairs each with its bundle file and a known BundleInfo, and fills both the bundle map and
 * the per-asset map of the returned JSON. The BundleInfo entries passed in are updated in place
 * with crc, hash, size, main asset and dependencies.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

public class BundleArtifactManifestBuilder : ManifestBuilder
{
	/// <summary>
	/// Depth-first walk that appends every *.manifest under dir, recursing into child folders
	/// before adding the folder's own files; a directory that does not exist adds nothing.
	/// </summary>
	void GetAllUnityManifestFiles(DirectoryInfo dir, List<FileInfo> outFiles)
	{
		if(dir.Exists)
		{
			DirectoryInfo[] childDirs = dir.GetDirectories();
			foreach(DirectoryInfo child in childDirs)
			{
				GetAllUnityManifestFiles(child, outFiles);
			}
			FileInfo[] manifestFiles = dir.GetFiles("*.manifest"); 
			outFiles.AddRange(manifestFiles);
		}
	}

	protected override string OnGetManifestVersion(string targetBundlePath)
	{
		LoggingManager.Log("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnGetManifestVersion(" + targetBundlePath + ")");

		DirectoryInfo bundleDir = new DirectoryInfo(targetBundlePath);
		string bundledir = bundleDir.Name;

		// Lead with bundle manifest for the target dir (e.g. "data" for "AssetBundles/Android/data/data.manifest")
		string rootBundleManifestPath = FileUtils.MakeFilePath(bundleDir.FullName, bundledir + ".manifest");

		// The root manifest lists each bundle with its dependencies; both go into a set, so a
		// bundle named by several others is counted once.
		TerribleYamlParser.ParsedManifestInfo bundleManifest = TerribleYamlParser.TerribleParseBundleManifest(rootBundleManifestPath);

		HashSet<string> allAssetBundleNames = new HashSet<string>();
		for(int i=0; i<bundleManifest.assetBundleInfos.Count; ++i)
		{
			TerribleYamlParser.ParsedBundleInfo bundleInfo = bundleManifest.assetBundleInfos[i];
			allAssetBundleNames.Add(bundleInfo.bundleName);
			allAssetBundleNames.UnionWith(bundleInfo.dependencies);
		}

		List<string> allBundleNames = new List<string>(allAssetBundleNames);
		// Sorting fixes the order of CRCs in the signature, so the same set of bundles always
		// yields the same version whatever order the root manifest lists them in.
		allBundleNames.Sort();

		var allUnityManifestPaths = allBundleNames.ConvertAll<FileInfo>( (x) => {return new FileInfo(FileUtils.MakeFilePath(bundleDir.FullName, x + ".manifest"));});

		StringBuilder unhashedSig = new StringBuilder();

		for(int i=0; i<allUnityManifestPaths.Count; ++i)
		{
			FileInfo unityManifestFileInfo = allUnityManifestPaths[i];

			TerribleYamlParser.ParsedBundleInfo bundleInfo = TerribleYamlParser.TerribleParseAssetManifest(unityManifestFileInfo.FullName);

			// A bundle whose manifest can't be found or parsed adds nothing to the signature, so
			// the version is computed from the remaining CRCs only.
			if(bundleInfo == null)
			{
				LoggingManager.LogWarning("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnGetManifestVersion: Unable to find manifest: " + unityManifestFileInfo.FullName);
				continue;
			}

			unhashedSig.Append(bundleInfo.crc);
		}

		StringBuilder hashedSig = new StringBuilder();

		// SHA1 the concatenated list of hashes
		using (HashAlgorithm hasher = SHA1.Create())
		{
			// Hashes the UTF-8 bytes (no BOM) of the concatenated CRC text; each of the 20 digest
			// bytes becomes two lowercase hex digits, giving a 40-character version string.
			byte[] sha1Data = hasher.ComputeHash( (new UTF8Encoding(false)).GetBytes(unhashedSig.ToString()) );
			for(int idx = 0, len = sha1Data.Length; idx < len; ++idx)
			{
				var b = sha1Data[idx];
				hashedSig.AppendFormat("{0:x2}", b);
			}
		}
		
		string final = hashedSig.ToString();

		return final;
	}
	
	protected override Json.Value OnBuildManifest(string versionedBundlesDir, string targetBundlePath, List<BundleInfo> allBundleInfos)
	{
		LoggingManager.Log("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnBuildManifest(" + 
			string.Join(",", new string [] {
				"" + versionedBundlesDir,
				"" + targetBundlePath,
				"" + allBundleInfos})
			+ ");");

		Json.Value rootJson = Json.Factory.CreateObject();

		Json.Value bundleJsonObj 		= Json.Factory.CreateObject();
		Json.Value nameAssetJsonObj 	= Json.Factory.CreateObject();

		rootJson[AssetManifest.subsectionBundleMap] = bundleJsonObj;
		rootJson[AssetManifest.subsectionNameAssets] = nameAssetJsonObj;

		List<FileInfo> files = new List<FileInfo>();
		DirectoryInfo allBundlesDir = new DirectoryInfo(targetBundlePath);

		// Crawl all child folders looking for Unity's manifest files
		GetAllUnityManifestFiles(allBundlesDir, files);

		// Each manifest needs a parseable file, a bundle file beside it and a matching BundleInfo;
		// if any of these fails, the entry is skipped and appears in neither JSON map.
		for(int i=0; i<files.Count; ++i)
		{
			FileInfo unityManifestFileInfo = files[i];

			TerribleYamlParser.ParsedBundleInfo parsedAssetManifest = TerribleYamlParser.TerribleParseAssetManifest(unityManifestFileInfo.FullName);

			if(parsedAssetManifest == null)
			{
				continue;
			}

			BundleInfo bundleInfo = GetBundleInfoByName(parsedAssetManifest.bundleName, allBundleInfos);
			
			// The bundle file is the manifest path without ".manifest", e.g.
			// "Android/data/data.manifest" gives "Android/data/data".
			string bundlePath = unityManifestFileInfo.FullName.Replace(".manifest", string.Empty);

			if(File.Exists(bundlePath) == false)
			{
				Debug.LogError("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnBuildManifest: No bundle file exists for bundle: \"" + bundlePath + "\". This could be caused by a stray .manifest file with no matching bundle. If file: \"" + bundlePath + ".manifest\" exists, try manually deleting it and running this again.");

                if (bundlePath.EndsWith("data"))
                {
                    Debug.LogError("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnBuildManifest: No bundle file exists for data bundle: DATA BUNDLE NOT BUILT. The game will crash at startup and/or use outdated data.");
                }

				continue;
			}

			FileInfo bundleFileInfo = new FileInfo(bundlePath);
			
			if(bundleInfo == null)
			{
				Debug.LogWarning("[DATA PIPELINE]::BundleArtifactManifestBuilder::OnBuildManifest: Manifest file exists for unknown bundle: " + parsedAssetManifest.bundleName);
				continue;
			}
			
			// Compute SHA1 of bundle
			StringBuilder hash = new StringBuilder();
			// The bundle's content hash is a SHA1 of the whole file read as a stream, written as
			// 40 lowercase hex characters.
			using (HashAlgorithm hasher = new SHA1Managed())
			{
				using(Stream s = new System.IO.FileStream(bundleFileInfo.FullName, FileMode.Open, FileAccess.Read))
				{	
					byte[] sha1Data = hasher.ComputeHash(s);		
					for(int idx = 0, len = sha1Data.Length; idx < len; ++idx)
					{
						var b = sha1Data[idx];
						hash.AppendFormat("{0:x2}", b);
					}
				}
			}
			
			// These writes change the caller's BundleInfo object, so after BuildManifest the list
			// passed in carries the values read from the artifacts.
			bundleInfo.crc = parsedAssetManifest.crc;
			bundleInfo.hash = hash.ToString();
			bundleInfo.bytes = bundleFileInfo.Length;
			bundleInfo.mainAsset = TerribleYamlParser.TrimPath(parsedAssetManifest.assets[0]);
			bundleInfo.dependencies = new List<string>(parsedAssetManifest.dependencies);

			_CreateBundleJsonForBundleInfo(bundleJsonObj, bundleInfo);

			// Add an asset entry for each asset contained in the bundle
			for(int assetIdx = 0; assetIdx < parsedAssetManifest.assets.Count; ++assetIdx)
			{
				string assetPath = parsedAssetManifest.assets[assetIdx];

				AssetManifest.AssetData assetData = new AssetManifest.AssetData();
				assetData.assetName = TerribleYamlParser.TrimPath(assetPath);
				assetData.bundleName = bundleInfo.bundleName;

				FileInfo assetFileInfo = new FileInfo(assetPath);
				// localPath is the asset's folder with the project Assets path prefix removed and
				// any extension trimmed, e.g. "<dataPath>/UI/Icons" gives "UI/Icons".
				assetData.localPath = FileUtils.TrimExtension(assetFileInfo.DirectoryName.Replace(Application.dataPath + "/", string.Empty));
				// The version is the bundle CRC truncated to int and made positive: a CRC of
				// 4000000000 becomes -294967296 as an int and then 294967296.
				assetData.version = Mathf.Abs((int)bundleInfo.crc);
				assetData.crc = (uint)bundleInfo.crc;
				assetData.forcedLocal = bundleInfo.forceLocal;

				nameAssetJsonObj[assetData.assetName] = _CreateAssetJsonForManifestEntry(assetData);
			}
		}

		Debug.Log("[DATA PIPELINE]::BundleArtifactManifestBuilder: Rewriting asset manifest based on bundle artifacts");
		return rootJson;
	}
}
