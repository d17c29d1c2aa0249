using System;
using UnityEngine;

/// <summary>
/// The tuning of the daily drip, read from the data file Files.dailyDripFile:
/// {"Currency": currency name, "FillRate": amount accrued per hour, "MaxAmount": cap of what can
/// wait to be collected, "CooldownSeconds": time after a collection before the drip fills again}.
/// Loaded by ReloadData with the other static data.
/// </summary>
public class DailyDripStaticDataManager
{
	private RalveRen _app;

	public DailyDripStaticDataManager()
	{
		IsLoaded = false;
		CurrencyType = Currency.HeroPoints;
	}

	#region Properties

	public bool IsLoaded { get; private set; }

	/// <summary>
	/// Name of the currency the drip gives.
	/// </summary>
	public string CurrencyType { get; private set; }

	/// <summary>
	/// Amount accrued per hour.
	/// </summary>
	public long FillRate { get; private set; }

	public long MaxAmount { get; private set; }

	public long CooldownSeconds { get; private set; }

	#endregion Properties

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void Teardown()
	{
		_app = null;
		IsLoaded = false;
	}

	public void ReloadData()
	{
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.dailyDripFile, OnDailyDripFileLoaded, null, false, false);
	}

	/// <summary>
	/// A file that does not parse keeps the previous tuning.
	/// </summary>
	public void Load(Json.Value json)
	{
		if (json.IsNull)
		{
			return;
		}

		string currency = json["Currency"].AsString;
		if (!string.IsNullOrEmpty(currency))
		{
			CurrencyType = currency;
		}
		FillRate = json["FillRate"].AsLong;
		MaxAmount = json["MaxAmount"].AsLong;
		CooldownSeconds = json["CooldownSeconds"].AsLong;
		IsLoaded = true;
	}

	private void OnDailyDripFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
		Json.Value json = Json.Factory.Null;
		try
		{
			json = Json.Parser.Parse(assetHandle.asset.text);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to load daily drip file: " + ex.Message);
		}
		Load(json);
		assetHandle.Release();
	}
}
