using System;
using UnityEngine;

/// <summary>
/// Alliance rules read from the AllianceConfig data file: the level needed to create or join an
/// alliance, size and text limits, the default emblem, and the cost of founding one. Every value
/// has a default until the file has arrived; the static-data load phase requests
/// the file. A key missing from the file keeps its default.
/// </summary>
public class AllianceConfigManager
{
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
	}

	public void Teardown()
	{
		_app = null;
	}

	/// <summary>
	/// Requests the file from the data manager (the static-data load phase calls it once the data
	/// manager is set up).
	/// </summary>
	public void ReloadData()
	{
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.allianceConfigFile, OnConfigLoaded);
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
