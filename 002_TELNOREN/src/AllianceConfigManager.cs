using System;
using UnityEngine;

/// <summary>
/// Alliance rules read from the AllianceConfig data file: the level needed to create or join an
/// alliance, size and text limits, the default emblem, and the cost of founding one. Every value
/// has a default until the file has arrived; the file is requested as soon as the data manager is
/// up. A key missing from the file keeps its default.
/// </summary>
public class AllianceConfigManager
{
	#region Constants

	/// <summary>
	/// Seconds between checks for the data manager while waiting to load the file.
	/// </summary>
	private const float LoadRetrySeconds = 0.5f;

	#endregion

	#region Public fields

	public int allianceCreationMinimumLevelReq = 10;
	public int allianceMaximumMembers = 30;
	public int allianceNameCharacterMinimum = 3;
	public int allianceNameCharacterLimit = 20;
	public int allianceDescriptionCharacterLimit = 200;
	public int allianceNoticeCharacterLimit = 200;
	public int allianceLeaderJoinDisplayLength = 12;
	public int allianceJoinRecommendations = 10;
	public string defaultEmblemImage = string.Empty;
	public IntRGBColor defaultEmblemColor = new IntRGBColor(255, 255, 255, 255);

	#endregion

	#region Private fields

	private RalveRen _app;
	private int _loadTask = -1;
	private string _allianceCurrencyType = Currency.Antimatter;
	private int _allianceCurrencyValue = 0;

	#endregion

	#region Properties

	public bool IsLoaded { get; private set; }

	#endregion

	public AllianceConfigManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
		IsLoaded = false;
		if (!TryLoad())
		{
			_loadTask = _app.AddTask(OnLoadTask, LoadRetrySeconds, true);
		}
	}

	public void Teardown()
	{
		if (_loadTask >= 0 && _app != null)
		{
			_app.CancelTask(_loadTask);
		}
		_loadTask = -1;
		_app = null;
	}

	#endregion

	/// <summary>
	/// What founding an alliance costs ("allianceCreationCost": {"type", "value"}).
	/// </summary>
	public Currency GetAllianceCurrency()
	{
		return new Currency(_allianceCurrencyType, _allianceCurrencyValue);
	}

	#region Private methods

	private void OnLoadTask()
	{
		if (TryLoad() && _app != null)
		{
			_app.CancelTask(_loadTask);
			_loadTask = -1;
		}
	}

	/// <summary>
	/// Requests the file once the data manager is set up; false while it is not.
	/// </summary>
	private bool TryLoad()
	{
		if (_app == null || _app.GetDataManager() == null || !_app.GetDataManager().IsSetup)
		{
			return false;
		}
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.allianceConfigFile, OnConfigLoaded);
		return true;
	}

	private void OnConfigLoaded(AssetHandle<TextAsset> handle, object param)
	{
		if (handle == null || handle.asset == null)
		{
			LoggingManager.LogError("Unable to load " + Files.allianceConfigFile);
			return;
		}
		try
		{
			Apply(Json.Parser.Parse(handle.asset.text));
			IsLoaded = true;
		}
		catch (Exception ex)
		{
			LoggingManager.LogError("Unable to read " + Files.allianceConfigFile + ": " + ex.Message);
		}
		handle.Release();
	}

	private void Apply(Json.Value config)
	{
		allianceCreationMinimumLevelReq = Json.Converter.AsInt(config["allianceCreationMinimumLevelReq"], allianceCreationMinimumLevelReq);
		allianceMaximumMembers = Json.Converter.AsInt(config["allianceMaximumMembers"], allianceMaximumMembers);
		allianceNameCharacterMinimum = Json.Converter.AsInt(config["allianceNameCharacterMinimum"], allianceNameCharacterMinimum);
		allianceNameCharacterLimit = Json.Converter.AsInt(config["allianceNameCharacterLimit"], allianceNameCharacterLimit);
		allianceDescriptionCharacterLimit = Json.Converter.AsInt(config["allianceDescriptionCharacterLimit"], allianceDescriptionCharacterLimit);
		allianceNoticeCharacterLimit = Json.Converter.AsInt(config["allianceNoticeCharacterLimit"], allianceNoticeCharacterLimit);
		allianceLeaderJoinDisplayLength = Json.Converter.AsInt(config["allianceLeaderJoinDisplayLength"], allianceLeaderJoinDisplayLength);
		allianceJoinRecommendations = Json.Converter.AsInt(config["allianceJoinRecommendations"], allianceJoinRecommendations);
		defaultEmblemImage = Json.Converter.AsString(config["defaultEmblemImage"], defaultEmblemImage);
		if (!config["defaultEmblemColor"].IsNull)
		{
			defaultEmblemColor = IntRGBColor.JsonToIntRGBColor(config["defaultEmblemColor"]);
		}
		Json.Value cost = config["allianceCreationCost"];
		if (!cost.IsNull)
		{
			_allianceCurrencyType = Json.Converter.AsString(cost["type"], _allianceCurrencyType);
			_allianceCurrencyValue = Json.Converter.AsInt(cost["value"], _allianceCurrencyValue);
		}
	}

	#endregion
}
