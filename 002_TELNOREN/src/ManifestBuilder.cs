/*
 * Base class for manifest builders: BuildManifest drives one run by asking the subclass for the
 * manifest JSON, then for a version string, then writing files. The version comes from the
 * subclass unless a callback is supplied; an optional version file records it, and the manifest is
 * written as a compiled .bin and a text .txt. _manifestFilename and _versionName are set at the
 * start of BuildManifest and read by the write helpers, so those helpers need BuildManifest to
 * have set them first. Shared helpers turn BundleInfo and AssetData into the JSON shapes that
 * subclasses put into the bundle and asset maps.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public abstract class ManifestBuilder
{
	/// <summary>
	/// Per-bundle record filled from configuration, from old manifest JSON through Parse, or from
	/// built artifacts, and compared with IsEqual to detect changes.
	/// </summary>
	public class BundleInfo
	{
		public string	bundleName		= string.Empty;
		public string 	bundlePath		= string.Empty;
		public long		crc				= 0L;
		public string	hash			= string.Empty;
		public long		bytes			= 0L;
		public bool		forceLocal		= false;
		public string	mainAsset		= string.Empty;

		public List<ManifestBuilder.AssetPathPair> containedAssets = new List<ManifestBuilder.AssetPathPair>();
		public System.Collections.Generic.List<string> dependencies = new System.Collections.Generic.List<string>();

		public Json.Value excludeArr = Json.Factory.CreateArray(null);
		public Json.Value whitelistExtensions = Json.Factory.CreateArray(null);

		/// <summary>
		/// A missing hash or dependency field leaves the current value in place; dependencies are
		/// appended to the existing list and then sorted.
		/// </summary>
		public void Parse(string name, Json.Value v) 
		{
			bytes = v[AssetManifest.bundleFieldNameBytes].AsLong;
			crc = v[AssetManifest.bundleFieldNameCRC].AsLong;
			if(!v[AssetManifest.bundleFieldNameHash].IsNull)
			{
				hash = v[AssetManifest.bundleFieldNameHash].AsString;
			}
			if(!v[AssetManifest.bundleFieldNameDependencies].IsNull)
			{
				v[AssetManifest.bundleFieldNameDependencies].ForeachArray((i, vv)=>
				{
					dependencies.Add(vv.AsString);
				});
				
				dependencies.Sort();
			}
		}

		/// <summary>
		/// Two infos are equal when hash, bytes and crc match, both have the same number of
		/// dependencies, and every one of this info's dependencies appears in the other's list, in
		/// any order.
		/// </summary>
		public bool IsEqual(BundleInfo other)
		{

			// Use the hash to see if the bundle has changed.
			if(hash.CompareTo(other.hash) != 0)
			{
				return false;
			}
			if(bytes != other.bytes)
			{
				return false;
			}
			if(crc != other.crc)
			{
				return false;
			}

			// Check dependencies
			if(dependencies.Count != other.dependencies.Count)
			{
				return false;
			}
			foreach(string dependency in dependencies)
			{
				if(other.dependencies.Contains(dependency) == false)
				{
					return false;
				}
			}

			return true;
		}
	}

	public class AssetPathPair
	{
		public string assetDBPath		= string.Empty;
		public string name				= string.Empty;
		public string path				= string.Empty;
		public string parentBundleName	= string.Empty;
	}

	protected string _manifestFilename;
	protected string _versionName;

	public void BuildManifest(string versionedBundlesDir, 
	                          string targetBundlePath, 
	                          string targetName, 
	                          string manifestFile, 
	                          string versionName, 
	                          bool writeManifestVersion,
	                          List<BundleInfo> allBundleInfos, 
	                          System.Func<string>	onGetExternalManifestVersion)
	{
		LoggingManager.Log("[DATA PIPELINE]::ManifestBuilder::BuildManifest(" + 
			string.Join(",", new string [] {
			"" + versionedBundlesDir,
			"" + targetBundlePath,
			"" + targetName,
			"" + manifestFile,
			"" + versionName,
			"" + writeManifestVersion,
			"" + allBundleInfos,
			"" + onGetExternalManifestVersion})
			+ ");");

		_manifestFilename 	= manifestFile;
		_versionName 		= versionName;

		// The manifest JSON is built before the version is resolved; a non-null callback replaces
		// OnGetManifestVersion entirely.
		Json.Value rootJson = OnBuildManifest(versionedBundlesDir, targetBundlePath, allBundleInfos);
		string manifestVersion = null;
		if(onGetExternalManifestVersion == null)
		{
			manifestVersion = OnGetManifestVersion(targetBundlePath);
		}
		else
		{
			manifestVersion = onGetExternalManifestVersion();
		}
		Debug.Log("[DATA PIPELINE]::BuildManifest: " + _versionName + ": " + manifestVersion);
		if(writeManifestVersion)
		{
			_WriteManifestVersionFile(targetBundlePath, manifestVersion);
		}
		// Revision 0 and compact text output are passed explicitly on every build.
		_WriteManifestFile (versionedBundlesDir, targetBundlePath, targetName, manifestVersion, rootJson, 0, false);
	}

	protected abstract Json.Value OnBuildManifest(string versionedBundlesDir, string targetBundlePath, System.Collections.Generic.List<BundleInfo> allBundleInfos);

	protected abstract string OnGetManifestVersion(string targetBundlePath);

	protected BundleInfo GetBundleInfoByName(string name, System.Collections.Generic.List<BundleInfo> infos)
	{
		return infos.Find(x => x.bundleName == name);
	}

	protected void _WriteManifestVersionFile(string targetBundlePath, string manifestVersion)
	{
		LoggingManager.Log("[DATA PIPELINE]::ManifestBuilder::_WriteManifestVersionFile( " + targetBundlePath + ", " +  manifestVersion + " )");
		
		// Write out *.version files
		string versionPath = FileUtils.MakeFilePath(targetBundlePath, _versionName.ToLower().Replace("version", string.Empty) + ".version.json");				
		
		// The version file name is _versionName lowercased with "version" removed, so
		// "AssetVersion" gives "asset.version.json" in targetBundlePath; its folder is created if
		// missing.
		var versionDir = Path.GetDirectoryName(versionPath);
		
		if(!Directory.Exists(versionDir))
		{
			Directory.CreateDirectory(versionDir);
		}

		// FileMode.Create truncates an existing version file; the file holds one object that maps
		// _versionName to the version string.
		using (Stream versionFile 				= new FileStream(versionPath, FileMode.Create, FileAccess.Write)) 
		{						
			Json.Builder versionJsonObj = new Json.Builder();
			versionJsonObj[_versionName] = (Json.Builder)manifestVersion;

			Json.Writer.Write(versionJsonObj, versionFile, false, "    ");	
			Debug.LogWarning("[DATA PIPELINE]: asset.version.json contents are now: \"" + _versionName + "\":\"" + manifestVersion + "\"");

			// "Editor" is the version FileSystemManifestBuilder reports, so this notice marks
			// manifests built without real bundle artifacts.
			if(_versionName == "AssetVersion" && manifestVersion == "Editor")
			{
				Debug.Log("[DATA PIPELINE]::BuildManifest: \"AssetVersion\" is \"Editor\". Unless overwritten by a later step, these asset bundles WILL NOT WORK ON DEVICE. Check below for a message confirming the rewrite.");
			}


		}
	}

	public static readonly string AndroidEditorBuildTargetPref = "AndroidEditorBuildTargetPref";

	/// <summary>
	/// Returns the stored preference value, or a fixed default name when the preference has never
	/// been set.
	/// </summary>
	public static string GetAssetManifestDirectoryName() 
	{
		return PlayerPrefs.GetString(AndroidEditorBuildTargetPref, "AndroidATCFull");
	}

	protected void _WriteManifestFile(string versionedBundlesDir, string targetBundlePath, string targetName, string manifestVersion, Json.Value root, int subsectionVersion = 0, bool prettyPrint = false)
	{	
		LoggingManager.Log("[DATA PIPELINE]::ManifestBuilder::_WriteManifestVersionFile(" + 
			string.Join(",", new string [] {
				"" + versionedBundlesDir,
				"" + targetBundlePath,
				"" + manifestVersion,
				"" + root,
				"" + subsectionVersion,
				"" + prettyPrint})
			+ ");");

		// Update the revision in the manifest
		root[AssetManifest.subsectionNameRevision] = Json.Factory.CreateInt(subsectionVersion);
		
		// Write out the asset manifests (.bin and .txt)
		var compiledJson = new MemoryStream();
		// The revision field is set on root first so both outputs include it; the compiled bytes
		// are kept in memory and copied to disk after rewinding.
		Json.Compiler.Compile(root, compiledJson, 0, 0);	
		string outDir	 = versionedBundlesDir;
		// _manifestFilename is a format string in which {0} takes the manifest version and {1} the
		// target name; the .txt path is that result with ".bin" replaced, so the two files differ
		// only when the name contains ".bin".
		string outPath	 = string.Format(_manifestFilename, manifestVersion, targetName);

		string finalFullPathBin = FileUtils.MakeFilePath(outDir, outPath);
		string finalFullPathTxt = finalFullPathBin.Replace(".bin", ".txt");

		using (Stream manifestFile 	= new FileStream( finalFullPathBin, FileMode.Create, FileAccess.Write)) 
		{
			compiledJson.Position = 0;
			compiledJson.WriteTo(manifestFile);
		}

		using (Stream manifestFileTxt = new FileStream( finalFullPathTxt, FileMode.Create, FileAccess.Write)) 
		{						
			Json.Writer.Write(root, manifestFileTxt, prettyPrint, "    ");	
		}
	}

	protected Json.Value _CreateAssetJsonForManifestEntry(AssetManifest.AssetData manifestEntry)
	{
		var jsonResult = new Json.Builder();
		
		jsonResult[AssetManifest.fieldNameVersion] = (Json.Builder)manifestEntry.version;
		// The crc is widened to long before it goes into JSON, so a uint above int range is stored
		// without a sign change.
		jsonResult[AssetManifest.fieldNameCrc] = (Json.Builder)(long)manifestEntry.crc;
		jsonResult[AssetManifest.fieldNameBundle] = (Json.Builder)manifestEntry.bundleName;
		jsonResult[AssetManifest.fieldNamePath] = (Json.Builder)manifestEntry.localPath;

		// forcedLocal is written only when true, so a missing field means the asset is not forced
		// local.
		if(manifestEntry.forcedLocal)
		{
			jsonResult[AssetManifest.fieldNameForcedLocal] = (Json.Builder)manifestEntry.forcedLocal;
		}
		
		return jsonResult;
	}
	
	protected void _CreateBundleJsonForBundleInfo(Json.Value bundleJson, BundleInfo info)
	{			
		Json.Value contentJson = Json.Factory.CreateObject();
		
		// Write bundle fields
		contentJson[AssetManifest.bundleFieldNameCRC] = Json.Factory.CreateLong(info.crc);
		contentJson[AssetManifest.bundleFieldNameMainAsset] = Json.Factory.CreateString(info.mainAsset);
		contentJson[AssetManifest.bundleFieldNameBytes] = Json.Factory.CreateLong(info.bytes);
		contentJson[AssetManifest.bundleFieldNameHash] = Json.Factory.CreateString(info.hash);	
		
		// The dependency array is left out for bundles without dependencies; the entry replaces
		// any earlier one with the same bundle name.
		if(info.dependencies.Count > 0)
		{
			contentJson[AssetManifest.bundleFieldNameDependencies] = Json.Builder.Build<string>(info.dependencies.ToArray(), 
				
				(x) => 
				{
					return Json.Factory.CreateString(x);
				});
		}
		
		bundleJson[info.bundleName] = contentJson;			
	}
}
