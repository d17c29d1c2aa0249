/*
 * Loads a table of per-currency recharge settings from the currency recharge file and serves
 * lookups by id. Setup registers a CurrencyRecharge container with the app and keeps the app,
 * which ReloadData needs, so Setup must come first. Teardown empties the table and undoes the
 * registration. A failed parse is logged and keeps the old table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrencyRechargeManager
{
	Dictionary<string, CurrencyRecharge> _recharges;
	RalveRen _app;

	public bool IsLoaded { get; private set; }

	public CurrencyRechargeManager()
	{
		_recharges = new Dictionary<string, CurrencyRecharge>();

		IsLoaded = false;
	}

	#region Public
	public void Setup(RalveRen app)
	{
		app.AddManagedContainer<CurrencyRecharge>();

		_app = app;
	}

	public void Teardown()
	{
		_recharges.Clear();

		if (_app != null)
		{
			_app.RemoveManagedContainer<CurrencyRecharge>();
			_app = null;
		}
	}

	public void ReloadData()
	{
		_app.GetDataManager().LoadAssetAsync<TextAsset>(Files.currencyRechargeFile, OnCurrencyRechargeFileLoaded, null, false, false);
	}

	void OnCurrencyRechargeFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
		Json.Value jRecharges = Json.Factory.Null;
		try
		{
			jRecharges = Json.Parser.Parse(assetHandle.asset.text);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to load recharges file: " + ex.Message);
		}

		if (!jRecharges.IsNull)
		{
			_recharges.Clear();

			jRecharges.ForeachObject((key, value) =>
			{
				// The indexer assignment means a repeated key replaces the earlier entry instead
				// of throwing.
				_recharges[key] = new CurrencyRecharge(value);
			});

			IsLoaded = true;
		}
		assetHandle.Release();
	}

	public bool TryGetRecharge(string id, out CurrencyRecharge data)
	{
		return _recharges.TryGetValue(id, out data);
	}
	#endregion Public

	public class CurrencyRecharge
	{
		public float RechargeAmount { get; private set; }
		public float RechargeTick { get; private set; }

		/// <summary>
		/// Both fields are read as floats by name from the JSON value.
		/// </summary>
		public CurrencyRecharge(Json.Value value)
		{
			RechargeAmount = value["rechargeAmount"].AsFloat;
			RechargeTick = value["rechargeTick"].AsFloat;
		}
	}
}
