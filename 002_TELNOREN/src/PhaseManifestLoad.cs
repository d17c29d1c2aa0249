using System.IO;
using UnityEngine;

/// <summary>
/// Reads the data and asset manifests that PhaseDownloadVersionedManifests saved, sets up the data
/// manager and the asset manager with them, and asks the quality settings to load their data.
/// Aborts when a manifest cannot be read.
/// </summary>
public class PhaseManifestLoad : Phase
{
	private Phase.PhaseResponse _response = Phase.PhaseResponse.Normal;

	public PhaseManifestLoad()
		: base()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
		RalveRen app = (RalveRen)hostApp;
		GlobalConfigManager config = app.GetGlobalConfig();
		string playerType = app.GetQualitySettingsManager().GetPlayerType();

		app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Loading manifests..."));

		// Data manifests are named by platform, asset manifests by player type, as they were downloaded.
		AssetManifest dataManifest = ReadManifest(Files.dataManifestFile, app.GetVersion(Versions.DataVersion), app.GetPlatformName());
		AssetManifest assetManifest = ReadManifest(Files.assetManifestFile, app.GetVersion(Versions.AssetVersion), playerType);
		if (dataManifest == null || assetManifest == null)
		{
			app.HandleLoadingError("manifest missing");
			_response = Phase.PhaseResponse.Abort;
			return;
		}

		AssetManager dataManager = app.GetDataManager();
		if (!dataManager.IsSetup)
		{
			dataManager.Setup(dataManifest, app.CoroutineRunner, config.GetDataBundleURL(), !config.useLocalData,
				config.maxAsyncAssetDownloaders, app.CheckFreeDiskSpace, app.AssetSystemPanic);
		}

		AssetManager assetManager = app.GetAssetManager();
		if (!assetManager.IsSetup)
		{
			assetManager.Setup(assetManifest, app.CoroutineRunner, config.GetAssetBundleURL(playerType), !config.useLocalAssets,
				config.maxAsyncAssetDownloaders, app.CheckFreeDiskSpace, app.AssetSystemPanic);
			app.SetAssetManifest(assetManifest);
		}

		app.GetQualitySettingsManager().ReloadData(Files.qualitySettingsFile);
		_response = Phase.PhaseResponse.Finished;
	}

	public override void Teardown(BaseApp hostApp)
	{
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return _response;
	}

	private static AssetManifest ReadManifest(string nameFormat, string version, string platformOrPlayerType)
	{
		string path = FileUtils.MakeFilePath(Application.persistentDataPath, string.Format(nameFormat, version, platformOrPlayerType));
		AssetManifest manifest = new AssetManifest();
		try
		{
			if (manifest.Load(path))
			{
				return manifest;
			}
			LoggingManager.LogError("PhaseManifestLoad: no manifest at " + path);
		}
		catch (System.Exception ex)
		{
			LoggingManager.LogError("PhaseManifestLoad: unable to read " + path + ": " + ex.Message);
		}
		return null;
	}
}
