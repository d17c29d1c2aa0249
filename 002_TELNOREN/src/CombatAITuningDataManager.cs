using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tuning for the computer opponent's move filters (AIMoveCancelFilter), read from the
/// CombatAITuning data file: when it may heal, and how likely it drops a taunt or an invisibility
/// move. Percentages are on a 0-100 scale; the profile id lists name the AI profiles each filter
/// applies to. Until the file has loaded every value is 0 and every list empty.
/// </summary>
public class CombatAITuningDataManager
{
	#region Fields

	private AssetManager _assetManager;

	private int _lowestTeammatePercentHealthBelowWhichAiHeals;
	private int _averageTeamPercentHealthBelowWhichAiHeals;
	private int _percentChanceToCancelTauntWhenAlone;
	private int _percentChanceToCancelTauntWhenAnotherTauntActive;
	private int _percentChanceToCancelInvisibilityWhenAlone;
	private List<string> _healFilterProfileID = new List<string>();
	private List<string> _tauntFilterProfileID = new List<string>();
	private List<string> _invisibilityFilterProfileID = new List<string>();

	#endregion

	#region Properties

	public int LowestTeammatePercentHealthBelowWhichAiHeals { get { return _lowestTeammatePercentHealthBelowWhichAiHeals; } }
	public int AverageTeamPercentHealthBelowWhichAiHeals { get { return _averageTeamPercentHealthBelowWhichAiHeals; } }
	public int PercentChanceToCancelTauntWhenAlone { get { return _percentChanceToCancelTauntWhenAlone; } }
	public int PercentChanceToCancelTauntWhenAnotherTauntActive { get { return _percentChanceToCancelTauntWhenAnotherTauntActive; } }
	public int PercentChanceToCancelInvisibilityWhenAlone { get { return _percentChanceToCancelInvisibilityWhenAlone; } }
	public List<string> HealFilterProfileID { get { return _healFilterProfileID; } }
	public List<string> TauntFilterProfileID { get { return _tauntFilterProfileID; } }
	public List<string> InvisibilityFilterProfileID { get { return _invisibilityFilterProfileID; } }

	#endregion

	#region Setup

	/// <summary>
	/// Keeps the data manager; the app sets this up before any data manifest is in, so the file is
	/// requested by ReloadData in the static-data phase.
	/// </summary>
	public void Setup(RalveRen app)
	{
		_assetManager = app.GetDataManager();
	}

	/// <summary>
	/// Requests the tuning file; the values are filled when it arrives.
	/// </summary>
	public void ReloadData()
	{
		if (_assetManager != null)
		{
			_assetManager.LoadAssetAsync<TextAsset>(Files.combatAITuning, OnLoad, null, false, false);
		}
	}

	public void Teardown()
	{
		_assetManager = null;
		_healFilterProfileID.Clear();
		_tauntFilterProfileID.Clear();
		_invisibilityFilterProfileID.Clear();
	}

	#endregion

	#region Load

	/// <summary>
	/// Replaces every value from the JSON object; a missing key reads as 0 or an empty list.
	/// </summary>
	public void ReloadData(Json.Value json)
	{
		_lowestTeammatePercentHealthBelowWhichAiHeals = json["LowestTeammatePercentHealthBelowWhichAiHeals"].AsInt;
		_averageTeamPercentHealthBelowWhichAiHeals = json["AverageTeamPercentHealthBelowWhichAiHeals"].AsInt;
		_percentChanceToCancelTauntWhenAlone = json["PercentChanceToCancelTauntWhenAlone"].AsInt;
		_percentChanceToCancelTauntWhenAnotherTauntActive = json["PercentChanceToCancelTauntWhenAnotherTauntActive"].AsInt;
		_percentChanceToCancelInvisibilityWhenAlone = json["PercentChanceToCancelInvisibilityWhenAlone"].AsInt;

		ReadIds(json["HealFilterProfileID"], _healFilterProfileID);
		ReadIds(json["TauntFilterProfileID"], _tauntFilterProfileID);
		ReadIds(json["InvisibilityFilterProfileID"], _invisibilityFilterProfileID);
	}

	private void OnLoad(AssetHandle<TextAsset> assetHandle, object param)
	{
		// A file that does not parse is logged and leaves the earlier values in place.
		try
		{
			ReloadData(Json.Parser.Parse(assetHandle.asset.text));
		}
		catch (System.Exception e)
		{
			LoggingManager.LogError("Unable to load data from source file " + Files.combatAITuning + ": " + e.Message);
		}
		assetHandle.Release();
	}

	private static void ReadIds(Json.Value array, List<string> ids)
	{
		ids.Clear();
		array.ForeachArray((int i, Json.Value v) =>
		{
			ids.Add(v.AsString);
		});
	}

	#endregion
}
