/*
 * Answers rank-up questions about a hero and starts rank-ups and unlocks. Most queries take a
 * proto ID and a profile and resolve the character through that profile's character manager. They
 * then read its rank, stats, shards, cost or view data from the progression data and configs that
 * Setup stores, so Setup must be called first. The configured maximum heroic rank divides heroes
 * from legends: IsNotALegend treats ranks at or below it as heroic, and IsJustALegend treats the
 * rank just past it as the first legendary one. Rank-ups, unlocks, shard counts and currency
 * balances act on the profile given to Setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroRankUpController
{
  /// <summary>
  /// Selects which of the four stat modifiers or stat values the switch-based methods below read.
  /// </summary>
  public enum RankUpType { STR, AGI, STA, INT };

	/// <summary>
	/// This profile is used by the rank-up and unlock actions, and by the shard and currency
	/// counts, even when a query passes another profile.
	/// </summary>
	private Profile _profile;
	private GlobalConfigManager _configs;
	private ProgressionDataManager _progressionDataManager;
  
	public void Setup(Profile profile, GlobalConfigManager configs, ProgressionDataManager progressionDataManager)
	{
		_profile = profile;
		_configs = configs;
		_progressionDataManager = progressionDataManager;
	}

	public CharacterInstance GetCharacterInstance(string characterProtoID, IProfile profile)
	{
		return profile.CharacterManager.GetCharacterByProtoId(characterProtoID);
	}

	private HeroStatsData.HeroStatsEntry GetCharacterStatsEntry(string characterProtoID, IProfile profile)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		// Stats are keyed by proto ID and current rank, so the entry describes the rank the hero
		// holds now.
		return _progressionDataManager.HeroStatsData.GetHeroStats(characterInstance.ProtoID, characterInstance.Rank);
	}

	public bool IsMaxRankedUp( string characterProtoID, IProfile profile )
	{
		var characterInstance = GetCharacterInstance( characterProtoID, profile );
		return (characterInstance.IsMaxRank(_configs, _progressionDataManager) );
	}

	public void PerformRankUp(string characterProtoID)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, _profile);
		// The lambda ignores the response and reports success, which queues a RankUpUpdated event;
		// null is passed for the other callback.
		_profile.PerformHeroRankUp(characterInstance, response => { RankedUpCallback(true); }, null);
	}

	public void RankedUpCallback( bool success)
	{
		if (success) 
		{
			RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent("RankUpUpdated" , true));
		}
	}

	public void PerformCharacterUnlock( string characterProtoID, System.Action callback)
	{
		var characterInstance = GetCharacterInstance (characterProtoID, _profile);
    RalveRen app = RalveRen.Instance;

		// On a response the caller's callback runs first, then one specific proto ID fires an FTUE
		// trigger, and then a character-unlock UI sound event is queued.
		bool canUnlockCharacter = _profile.PerformHeroRankUp (characterInstance, response => { CharacterUnlockCallback(true, callback);
                                                                                          if (characterProtoID == "proto_sinestro_s") {
                                                                                            app.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraUnlockBaneEnded, null);
                                                                                          }
                                                                                          app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName , UIButtonSound.Sound.CharacterUnlock.ToString()));
		                                                                                        } , null);
    // Input is blocked only when the rank-up call returned true and the character was not already
    // owned; nothing in this method pops the block.
    if (canUnlockCharacter && !_profile.CharacterManager.OwnsCharacter(characterProtoID))
    {
      InputBlocker.PushBlock();
    }
	}

	public void CharacterUnlockCallback( bool success, System.Action UIcallback )
	{
		if (success) 
		{
			UIcallback();
		}
	}

	public int GetCurrentDisplayRank(string characterProtoID, IProfile profile)
	{
    CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
    if (characterInstance == null)
    {
      // When the profile holds no instance for the ID, the display rank is 0.
      return 0;
    }
		return characterInstance.GetDisplayRank(_configs);	
	}

	public int GetCurrentRank(string characterProtoID, IProfile profile)
	{
    CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
    if (characterInstance == null)
    {
      // A missing character counts as rank 0, which CanUnlockCharacter reads as not yet unlocked
      // and IsNotALegend reads as heroic.
      return 0;
    }
		return characterInstance.GetRank();	
	}

	public int GetMaximumRank(string characterProtoID, IProfile profile)
	{
    CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
    if (characterInstance == null)
    {
      return 0;
    }
    return characterInstance.GetMaxRank(_configs, _progressionDataManager);
	}

	public Currency GetRankCost(string characterProtoID, IProfile profile)
	{
		var heroStatsEntry = GetCharacterStatsEntry(characterProtoID, profile);
		CurrencyPrototype currencyProto = RalveRen.Instance.GetProtoDB().GetPrototype<CurrencyPrototype>(heroStatsEntry.RankUpCurrency);
    // Falls back to hero points when the entry's currency ID matches no prototype in the database;
    // the amount is always RankUpCost.
    return new Currency(currencyProto == null ? Currency.HeroPoints : currencyProto.TypeName, heroStatsEntry.RankUpCost);
	}

	public enum DefaultCurrencySpriteName
	{
		generic_pay_essence_icon,
		generic_pay_ascension_icon
	}

	public string GetCurrencySpriteName(string characterProtoID, IProfile profile)
	{
		var heroStatsEntry = GetCharacterStatsEntry(characterProtoID, profile);
		CurrencyPrototype currencyProto = RalveRen.Instance.GetProtoDB().GetPrototype<CurrencyPrototype>(heroStatsEntry.RankUpCurrency);
		string currencySpriteName = string.Empty;
		if (currencyProto != null) 
		{
			// The icon follows the rank band: with a heroic limit of 5, rank 4 shows the essence
			// icon and rank 5 the ascension icon. An unknown currency yields an empty name.
			currencySpriteName = (GetCurrentRank(characterProtoID, profile) < GetRankHeroLimit()) ? DefaultCurrencySpriteName.generic_pay_essence_icon.ToString() : DefaultCurrencySpriteName.generic_pay_ascension_icon.ToString();
		}
		return currencySpriteName;
	}

	public long GetCurrencyCost(string characterProtoID, IProfile profile)
	{
		long cost = 0;

		// Returns a balance from the Setup profile: hero points below the heroic limit, and
		// ascension points at or above it.
		if (GetCurrentRank(characterProtoID, profile) < GetRankHeroLimit()) 
		{
			cost = _profile.GetCurrency(Currency.HeroPoints);
		}
		else 
		{
			cost = _profile.GetCurrency(Currency.AscensionPoints);
		}
		return cost;
	}

	public bool CanUnlockCharacter( string characterProtoID, IProfile profile )
	{
		int currentShards 	= GetCurrentShards( characterProtoID, profile );
		int maxShards 		= GetMaximumShards( characterProtoID, profile );
		int currentRank 	= GetCurrentRank( characterProtoID, profile );

		// All three conditions must hold: rank 0, a positive requirement and enough shards.
		// Needing 10 and holding 10 gives true; holding 9, or a requirement of 0, gives false.
		return ( ( currentRank == 0 ) && ( maxShards > 0 ) && !( currentShards < maxShards ) );
	}

	public List<CharacterPrototype> GetUnlockableProtos()
	{
		RalveRen app = RalveRen.Instance;
		ProtoDBManager protoDB = app.GetProtoDB();
		string[] characterProtoIds = app.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();
		List<CharacterPrototype> unlockables = new List<CharacterPrototype>(characterProtoIds.Length);
		HeroRankUpController heroRankupController = app.GetHeroRankUpController();
		// Because each match is inserted at the front, the result runs opposite to the ID order,
		// so unlockable IDs A then B give [B, A].
		for( int i = 0; i < characterProtoIds.Length; ++i )
		{
			string protoId = characterProtoIds[i];
			CharacterPrototype proto = protoDB.GetPrototype<CharacterPrototype>(protoId);
      // Each ID is checked against the profile currently being inspected, not the Setup profile.
      IProfile profile = app.GetHeroLibraryUIController().CurrentProfileInspecting;
      if (heroRankupController.CanUnlockCharacter(protoId, profile))
      {
        // if this character is unlockable, insert it at the beginning of the list
        unlockables.Insert(0, proto);  
      }
		}

		return unlockables;
	}

	public int GetCurrentShards(string characterProtoID, IProfile profile)
	{
		var heroStatsEntry = GetCharacterStatsEntry(characterProtoID, profile);
    int shards = 0;
    if (heroStatsEntry == null)
    {
      return shards;
    }
		string rankUpItem = heroStatsEntry.RankUpItem;
    // Shards are counted by the entry's rank-up item in the Setup profile's shard inventory,
    // whichever profile was passed.
    shards =  _profile.InventoryManager.ShardInventoryData.GetItemStackCount(rankUpItem);
		return shards;
	}

	public int GetMaximumShards(string characterProtoID, IProfile profile)
	{
		var heroStatsEntry = GetCharacterStatsEntry(characterProtoID, profile);
    if (heroStatsEntry == null)
    {
      return 0;
    }
		// This is the shard requirement at the current rank; a missing entry gives 0, which makes
		// CanUnlockCharacter false.
		return heroStatsEntry.RankUpItemQty;
	}

	/// <summary>
	/// gets the sprite name for the corresponding shard. 
	/// </summary>
	/// <returns>The icon shard.</returns>
	/// <param name="characterProtoID">Character proto ID.</param>
	/// <param name="profile">Profile.</param>
	public string GetIconShard(string characterProtoID, IProfile profile)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		ShardPrototype shard = characterInstance.GetShardPrototype();
    string shardSpriteName = string.Empty;
    if (shard != null)
    {
      // Returns an empty string when the instance has no shard prototype; otherwise the helper
      // derives the name using the Setup profile's character manager and the configs.
      shardSpriteName = Helpers.GetActualShardSpriteName(shard, _profile.CharacterManager, _configs);
    }
    return shardSpriteName;
	}

	public ShardPrototype GetShardPrototype(string characterProtoID, IProfile profile)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		return characterInstance.GetShardPrototype();
	}

	public string GetHeroName(string characterProtoID, IProfile profile)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		return characterInstance.GetName();
	}

	public float GetCurrentModifier(string characterProtoID, RankUpType modifierType, IProfile profile)
	{
		float modifier = 0;
		var heroStatsEntry = GetCharacterStatsEntry(characterProtoID, profile);

		// Any unmatched type leaves the modifier at 0.
		switch (modifierType) 
		{
		case RankUpType.STR:
			modifier = heroStatsEntry.StrMod;
			break;
		case RankUpType.AGI:
			modifier = heroStatsEntry.AgiMod;
			break;
		case RankUpType.STA:
			modifier = heroStatsEntry.StaMod;
			break;
		case RankUpType.INT:
			modifier = heroStatsEntry.IntMod;
			break;
		default:
			break;
		}

		return modifier;
	}

	/// <summary>
	/// Returns a localization key, not display text; an unknown type returns an empty string.
	/// </summary>
	public string GetLocalizedStatType(RankUpType type)
	{
		string localizedType = string.Empty;
		switch (type) 
		{
		case RankUpType.STR:
			localizedType = "tf_stats_strength";
			break;
		case RankUpType.AGI:
			localizedType = "tf_stats_agility";
			break;
		case RankUpType.STA:
			localizedType = "tf_stats_stamina";
			break;
		case RankUpType.INT:
			localizedType = "tf_stats_intelligence";
			break;
		}	
		return localizedType;
	}

	public float GetPreviousRankModifier(string characterProtoID, RankUpType modifierType, IProfile profile)
	{
		float modifier = 0;
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		// The entry one rank below the current rank describes the hero before its latest rank-up,
		// for comparison with GetCurrentModifier.
		var heroStatsEntry = _progressionDataManager.HeroStatsData.GetHeroStats(characterInstance.ProtoID, characterInstance.Rank - 1);

		switch (modifierType) 
		{
		case RankUpType.STR:
			modifier = heroStatsEntry.StrMod;
			break;
		case RankUpType.AGI:
			modifier = heroStatsEntry.AgiMod;
			break;
		case RankUpType.STA:
			modifier = heroStatsEntry.StaMod;
			break;
		case RankUpType.INT:
			modifier = heroStatsEntry.IntMod;
			break;
		default:
			break;
		}	
		return modifier;
	}

	public int GetCurrentStats(string characterProtoID, RankUpType modifierType, IProfile profile)
	{
		float statValue = 0;
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);

		switch (modifierType) 
		{
		case RankUpType.STR:
		{
			statValue = characterInstance.GetStat(HeroStat.Strength);
			break;
		}
		case RankUpType.AGI:
		{
			statValue = characterInstance.GetStat(HeroStat.Agility);
			break;
		}
		case RankUpType.STA:
		{
			statValue = characterInstance.GetStat(HeroStat.Stamina);
			break;
		}
		case RankUpType.INT:
		{
			statValue = characterInstance.GetStat(HeroStat.Intelligence);
			break;
		}
		default:
			break;
		}	
		// Stat values are floats, rounded by the helper before they are returned.
		return Helpers.RoundToInt(statValue);
	}

	public int GetPreviousRankStats(string characterProtoID, RankUpType modifierType, IProfile profile)
	{
		float statValue = 0;
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
		int previousRank = characterInstance.Rank - 1;

		switch (modifierType) 
		{
		case RankUpType.STR:
		{
			// The level stays at its current value and only the rank drops by one, so comparing
			// with GetCurrentStats shows the change due to rank alone.
			statValue = characterInstance.GetStat(HeroStat.Strength, previousRank, characterInstance.Level);
			break;
		}
		case RankUpType.AGI:
		{
			statValue = characterInstance.GetStat(HeroStat.Agility, previousRank, characterInstance.Level);
			break;
		}
		case RankUpType.STA:
		{
			statValue = characterInstance.GetStat(HeroStat.Stamina, previousRank, characterInstance.Level);
			break;
		}
		case RankUpType.INT:
		{
			statValue = characterInstance.GetStat(HeroStat.Intelligence, previousRank, characterInstance.Level);
			break;
		}
		default:
			break;
		}	
		return Helpers.RoundToInt(statValue);
	}

	public int GetPowerBeforeRU(string characterProtoID, IProfile profile)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
		// Uses the current level at one rank lower; GetPowerAfterRU uses the current rank, so the
		// pair brackets the last rank-up.
		return characterInstance.GetPower(characterInstance.Rank - 1, characterInstance.Level);
	}

	public int GetPowerAfterRU(string characterProtoID, IProfile profile)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
		return characterInstance.GetPower(characterInstance.Rank, characterInstance.Level);
	}

	public int GetRankHeroLimit()
	{
		// This is the heroic rank ceiling; the limit checks and ascended view lookups in this
		// class use this value, either through this method or directly.
		return _configs.maximumHeroicRank;
	}

	public bool IsALegend(string characterProtoID, IProfile profile)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID, profile);
		return characterInstance.IsAscended(_configs);
	}

  public bool IsALegend(CharacterInstance characterInstance)
  {
    return characterInstance.IsAscended(_configs);
  }

	public bool IsReadyToAscend(string characterProtoID, IProfile profile)
	{
		CharacterInstance characterInstance= GetCharacterInstance(characterProtoID, profile);
		return characterInstance.IsReadyToAscend(_configs);
	}

	public bool IsAlmostALegend(string characterProtoID, IProfile profile)
	{
		int maxRank = _configs.maximumHeroicRank;
		// True one rank below the heroic limit: with a limit of 5, at rank 4.
		return (GetCurrentRank(characterProtoID, profile) == (maxRank - 1));
	}

	public bool IsJustALegend(string characterProtoID, IProfile profile)
	{
		// True only at the first rank past the limit: with a limit of 5, at rank 6.
		return GetCurrentRank(characterProtoID, profile) == GetRankHeroLimit() + 1;
	}

	public bool IsNotALegend(string characterProtoID, IProfile profile)
	{
		// Rank equal to the limit still counts as not a legend.
		return GetCurrentRank(characterProtoID, profile) <= GetRankHeroLimit();
	}

	public string GetCharacterPortrait(string characterProtoID, IProfile profile)
	{
		var characterInstance = GetCharacterInstance(characterProtoID, profile);
		return characterInstance.ViewEntry.Portrait;
	}

  /// <summary>
  /// Returns the portrait asset name of the hero's ascended rank from its prototype id
  /// </summary>
	public string GetAscendedCharacterPortrait(string characterProtoID)
	{
		var characterViewData = _progressionDataManager.CharacterViewData;
		// Reads view data at the first rank past the heroic limit, so a limit of 5 reads rank 6,
		// whatever rank the hero actually holds.
		var rank = _configs.maximumHeroicRank + 1;
		var characterViewEntry = characterViewData.GetViewData(characterProtoID, rank);
		return characterViewEntry.Portrait;
	}

	public string GetAscendedCharacterModelPrefabAsset(string characterProtoID)
	{
		var characterViewData = _progressionDataManager.CharacterViewData;
		var rank = _configs.maximumHeroicRank + 1;
		var characterViewEntry = characterViewData.GetViewData(characterProtoID, rank);
		return characterViewEntry.ModelPrefabAsset;
	}
	
	public string GetCharacterModelPrefabAsset(string characterProtoID)
	{
		var characterViewData = _progressionDataManager.CharacterViewData;
		// The base model comes from rank 1 view data, whatever rank the hero holds.
		var characterViewEntry = characterViewData.GetViewData(characterProtoID, 1);
		return characterViewEntry.ModelPrefabAsset;
	}

  public string GetLegendaryDescription(string characterID, IProfile profile)
  {
    LocalizationManager localizer = RalveRen.Instance.GetLocalizationManager();

    // Passes the current rank's shard requirement under "0" and the rank cost amount under "1" to
    // the description text.
    int shardsNeeded = GetMaximumShards( characterID, profile );
    int legendCost = GetRankCost( characterID, profile ).Value;
		return localizer.T("tf_legend_description", 
                       "0", shardsNeeded.ToString(),
                       "1", legendCost.ToString() );
  }

	public void Teardown()
	{
		
	}
}
