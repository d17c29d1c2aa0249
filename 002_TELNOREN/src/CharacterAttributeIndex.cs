/*
 * Holds a JSON index read from a bundled text asset and answers lookups against it: lists of
 * character, synergy, campaign, map, schedule and XP item IDs, plus several ID-to-ID joins. Setup
 * starts an asynchronous load, and IsLoaded becomes true once a non-null asset reaches
 * SetupFromAssetBytes, even if parsing then failed and was only logged. The array getters copy
 * their JSON array into a string array on the first call and return that same array afterward.
 */
using System;
using UnityEngine;
public class CharacterAttributeIndex
{
	private string[] _ownable;

	private string[] _all;

	private string[] _allSynergies;

	private string[] _allXpItemIDs;

	/// <summary>
	/// Starts as Null, so lookups guarded by IsNull return defaults until loading finishes.
	/// </summary>
	private Json.Value _cache = Json.Factory.Null;

	public bool IsLoaded
	{
		get;
		private set;
	}

	public void Setup(AssetManager assetManager)
	{
		IsLoaded = false;
		assetManager.LoadAssetAsync(Files.characterAttributeIndex, delegate(AssetHandle<TextAsset> h, object p)
		{
			if (h.asset != null)
			{
				SetupFromAssetBytes(h.asset.bytes);
				IsLoaded = true;
			}
		}, null, false, false);
	}

	/// <summary>
	/// On a parse error the message is logged and the previous cache is kept.
	/// </summary>
	public void SetupFromAssetBytes(byte[] bytes)
	{
		try
		{
			_cache = Json.Compiler.Parse(bytes, bytes.Length, 0u);
		}
		catch (Exception ex)
		{
			LoggingManager.LogError("Unable to load data from source file CharacterAttributeIndex: " + ex.Message);
		}
	}

	public void Teardown()
	{
		// Replaces the cache with an empty object rather than Null, so the IsNull guards no longer
		// short-circuit; arrays already built stay cached.
		_cache = Json.Factory.CreateObject(null);
	}

	public Json.Value GetConditionalListIfPresent(string abilityProtoID)
	{
		return (!_cache.IsNull) ? _cache["Conditionals"][abilityProtoID] : Json.Factory.Null;
	}

	public string GetCharacterProtoIDByShardID(string shardID)
	{
		// Returns an empty string while nothing is loaded.
		return (!_cache.IsNull) ? _cache["ShardIDToProtoID"][shardID].AsString : string.Empty;
	}

	public string GetAbilityToChoreographyId(string abilityID)
	{
		Json.Value value = Json.Factory.Null;
		if (!_cache.IsNull)
		{
			Json.Value abilityChoreoJoin = _cache["AbilityChoreoJoin"];
			value = abilityChoreoJoin[abilityID];
		}
		return value.AsString;
	}

	public string[] GetOwnableCharacterProtoIDs()
	{
		if (_ownable == null)
		{
			Json.Value value = _cache["OwnableCharacters"];
			_ownable = new string[value.Size];
			for (int i = 0; i < value.Size; i++)
			{
				_ownable[i] = value[i].AsString;
			}
		}
		return _ownable;
	}

	public string[] GetAllCharacterProtoIDs()
	{
		if (_all == null)
		{
			Json.Value value = _cache["AllCharacters"];
			_all = new string[value.Size];
			for (int i = 0; i < value.Size; i++)
			{
				_all[i] = value[i].AsString;
			}
		}
		return _all;
	}

	public string GetPotentialRewardIDFromScriptedBattleID(string scriptedBattleID)
	{
		Json.Value value = _cache["ScriptedBattlePotentialRewards"][scriptedBattleID];
		return value.AsString;
	}

	public Json.Value GetUpgradeCategoryProtoIDs()
	{
		return _cache["UpgradeCategoryProtoIDs"];
	}

	/// <summary>
	/// Falls back to the type string itself when the index has no entry for it.
	/// </summary>
	public string GetCurrencyProtoIDByType(string type)
	{
		Json.Value value = _cache["CurrencyProtoIDByType"][type];
		return value.IsNull ? type : value.AsString;
	}

	public Json.Value GetAllCampaignIDs()
	{
		return _cache["CampaignIDs"];
	}

	public Json.Value GetAllMapIDs()
	{
		return _cache["MapIDs"];
	}

	public Json.Value GetAllScheduleIDs()
	{
		return _cache["ScheduleIDs"];
	}

	public string[] GetAllSynergies()
	{
		if (_allSynergies == null)
		{
			Json.Value value = _cache["AllSynergies"];
			_allSynergies = new string[value.Size];
			for (int i = 0; i < value.Size; i++)
			{
				_allSynergies[i] = value[i].AsString;
			}
		}
		return _allSynergies;
	}

	public string[] GetAllXPItemIDs()
	{
		if (_allXpItemIDs == null)
		{
			Json.Value value = _cache["XPItemIDs"];
			_allXpItemIDs = new string[value.Size];
			for (int i = 0; i < value.Size; i++)
			{
				_allXpItemIDs[i] = value[i].AsString;
			}
		}
		return _allXpItemIDs;
	}
}
