/*
 * Answers gear-progression queries for one character and sends the two server-side gear level-up
 * requests. A character has an overall gear level and a separate level for each gear piece. A
 * piece counts as crafted once its level is above the overall level, and the overall level can
 * rise only when every piece is exactly one above it. Queries read the IProfile passed to them, so
 * another player's profile can be inspected, while the two level-up calls act on the profile
 * stored by Setup. Recipe, cost and stat figures come from each piece's GearPrototype rank data
 * for a given level; the level cap and the overall-level requirements come from the progression
 * data.
 */
using System;
using System.Collections.Generic;


public class HeroGearController
{
    /// <summary>
    /// Event name queued after a successful overall gear level-up; its data is the character proto
    /// id.
    /// </summary>
    public const string GearLeveledUp = "GearLeveledUp";

    /// <summary>
    /// Only LevelUpGear and LevelUpGearPiece use this profile; every query uses its IProfile
    /// argument instead.
    /// </summary>
    Profile _profile;
    ProtoDBManager _protoDB;
    ProgressionDataManager _progressionData;
    
    public HeroGearController ()
    {       
    }

    /// <summary>
    /// Call this before any method that reads prototypes or progression data or levels up gear,
    /// because these fields stay null until it runs.
    /// </summary>
    public void Setup(Profile profile, ProgressionDataManager progressionData, ProtoDBManager protoDBManager)
    {
        _profile = profile;        
        _progressionData = progressionData;
        _protoDB = protoDBManager;
    }
    
    public void Teardown()
    {        
    }

    /// <summary>
    /// Snapshot of one recipe ingredient for a piece's next level. The owned count is copied once
    /// at construction and does not follow later inventory changes.
    /// </summary>
    public class GearMaterial
    {
        private string _materialProtoId;
        private int _ownedCount;
        private int _neededCount;
        private int _rank;

        public GearMaterial(string protoId, int ownedCount, int neededCount, int rank)
        {
            _materialProtoId = protoId;
            _ownedCount = ownedCount;
            _neededCount = neededCount;
            _rank = rank;
        }

        public string GetMaterialProtoId() { return _materialProtoId; }
        public int GetNeededCount() { return _neededCount; }
        public int GetOwnedCount(string characterProtoId) { return _ownedCount; }
        public int GetRank(string characterProtoId) { return _rank; }
        /// <summary>
        /// Owned 3 against needed 3 gives true; owned 2 gives false.
        /// </summary>
        public bool HasNecessaryCount(string characterProtoId) { return _ownedCount >= _neededCount; }
    }

    /// <summary>
    /// Lists the ingredients needed to raise the piece to its next level, each with how many of
    /// that material at that rank the profile holds. A piece already at the maximum level yields an
    /// empty list, so callers need no separate max check.
    /// </summary>
    public List<GearMaterial> GetGearRecipeMaterials(string characterProtoId, string gearProtoId, IProfile profile)
    {
        List<GearMaterial> materialList = new List<GearMaterial>(5);
        RankedInventory gearMaterials = profile.InventoryManager.GearMaterials;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);

        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;
        int maxGearLevel = _progressionData.GearLevelData.GetGearMaxLevel();
        // The next level is the current one plus one, so a piece at 5 with a maximum of 5 asks for
        // level 6 and fails this range test, and no rank data is read.
        if (newGearLevel > 0 && newGearLevel <= maxGearLevel)
        {
            GearRankData nextGearLevelData = gearProto.GetGearRankData(newGearLevel);

            for (int i = 0; i < nextGearLevelData.RecipeList.Count; i++)
            {
                Reward recipe = nextGearLevelData.RecipeList[i];
                // Recipe entries with an amount of zero or less are skipped and never appear as
                // required materials.
                if (recipe.Amount > 0)
                {
                    // Ownership is counted per material and rank, so the same material held at a
                    // different rank does not count.
                    int ownedItemCount = gearMaterials.GetItemCountForRank(recipe.ID, recipe.Rank);
                    GearMaterial material = new GearMaterial(recipe.ID, ownedItemCount, (int)recipe.Amount, recipe.Rank);
                    materialList.Add(material);
                }
            }
        }

        return materialList;
    }

    public int GetMaterialInventoryCount(string materialProtoId, int materialRank, IProfile profile)
    {
        RankedInventory gearMaterials = profile.InventoryManager.GearMaterials;
        return gearMaterials.GetItemCountForRank(materialProtoId, materialRank);
    }

    /// <summary>
    /// Builds the stat keys to display for a piece: first those of its current level, then any new
    /// ones from the next level, or from the current level again once at maximum. For example,
    /// current stats Attack and Health with next-level stats Health and Speed give Attack, Health,
    /// Speed. A piece at level 0 contributes only next-level keys.
    /// </summary>
    public List<HeroStat> GetGearStatsKey(string characterProtoId, string gearProtoId, IProfile profile)
    {
        List<HeroStat> keys;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        int curGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);

        if (curGearLevel > 0)
        {
            keys = GetGearStatsName(gearProtoId, curGearLevel);
        }
        else
        {
            keys = new List<HeroStat>();
        }

        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;

        // At maximum there is no next level, so the current one is reused. IsMaxLevel is also true
        // when the overall gear level is at maximum, even if this piece is lower.
        if(IsMaxLevel(characterProtoId, gearProtoId, profile))
        {
            newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);
        }

        int maxGearLevel = _progressionData.GearLevelData.GetGearMaxLevel();
        if (newGearLevel > 0 && newGearLevel <= maxGearLevel)
        {
            for (int count = 0; count < GetGearStatsName(gearProtoId, newGearLevel).Count; count++)
            {
                HeroStat key = GetGearStatsName(gearProtoId, newGearLevel)[count];
                // The Contains check prevents duplicate keys and keeps them in first-seen order.
                if(!keys.Contains(key))
                {
                    keys.Add(key);
                }
            }
        }

        return keys;
    }

    /// <summary>
    /// Returns one stat at the piece's next level, or at its current level once IsMaxLevel holds.
    /// Returns 0 when that level is 0 or the stat is absent there.
    /// </summary>
    public float GetNextGearStat(string characterProtoId, string gearProtoId, HeroStat gearStatName, IProfile profile)
    {
        float statValue = 0;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);

        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;

        if (IsMaxLevel(characterProtoId, gearProtoId, profile))
        {
            newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);
        }

        if (newGearLevel > 0)
        {
            statValue = GetGearStatForKey(gearProtoId, newGearLevel, gearStatName);
        }

        return statValue;
    }

    /// <summary>
    /// Returns one stat at the current piece level, or 0 for a piece at level 0 or a stat that
    /// level does not define.
    /// </summary>
    public float GetCurrentGearStat(string characterProtoId, string gearProtoId, HeroStat gearStatName, IProfile profile)
    {
        float statValue = 0;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);

        int gearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);

        if (gearLevel > 0)
        {
            statValue = GetGearStatForKey(gearProtoId, gearLevel, gearStatName);
        }

        return statValue;
    }

    /// <summary>
    /// Pairs a stat with its value for display; the private GetGearStats only ever builds these
    /// from positive values.
    /// </summary>
    public class GearStats
    {
        public HeroStat heroStat { get; private set; }
        public float Value { get; private set; }

        public GearStats(HeroStat heroStat, float statValue)
        {
            this.heroStat = heroStat;
            this.Value = statValue;
        }
    };

    /// <summary>
    /// Returns the piece's current-level stats, or an empty list at level 0, so level 0 is never
    /// passed to GetGearRankData.
    /// </summary>
    public List<GearStats> GetGearStats(string characterProtoId, string gearProtoId, IProfile profile)
    {
        List<GearStats> stats;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        int curGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);
        if (curGearLevel > 0)
        {
            stats = GetGearStats(gearProtoId, curGearLevel);
        }
        else
        {
            stats = new List<GearStats>();
        }

        return stats;
    }

    /// <summary>
    /// Returns the stats the piece would have after one more level. Unlike GetNextGearStat, a piece
    /// already at maximum yields an empty list rather than its current stats.
    /// </summary>
    public List<GearStats> GetNextLevelGearStats(string characterProtoId, string gearProtoId, IProfile profile)
    {
        List<GearStats> stats;

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);

        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;
        int maxGearLevel = _progressionData.GearLevelData.GetGearMaxLevel();
        {
            if (newGearLevel > 0 && newGearLevel <= maxGearLevel)
            {
                stats = GetGearStats(gearProtoId, newGearLevel);
            }
            else
            {
                stats = new List<GearStats>();
            }
        }

        return stats;
    }

    /// <summary>
    /// Hero point cost of raising the piece one level, read from the next level's rank data, or 0
    /// when IsMaxLevel holds. The max check comes before the lookup, so a level above the maximum
    /// is never requested.
    /// </summary>
    public Currency GetGearCraftingCost(string characterProtoId, string gearProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);

        if (IsMaxLevel(characterProtoId, gearProtoId, profile))
        {
            return new Currency(Currency.HeroPoints, 0);
        }

        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;
        int cost = gearProto.GetGearRankData(newGearLevel).UpgradeCost;
        return new Currency(Currency.HeroPoints, cost); 
    }

    /// <summary>
    /// Hero point cost of raising the overall gear level, read from progression data for GearLevel
    /// + 1, or 0 once the overall level is at maximum.
    /// </summary>
    public Currency GetGearLevelUpCost(string characterProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        int newGearLevel = characterInstance.GearLevel + 1;
        
        if (IsMaxLevel(characterProtoId, profile))
        {
            return new Currency(Currency.HeroPoints, 0);
        }

        int cost = _progressionData.GearLevelData.GetUpgradeCost(newGearLevel);
        return new Currency(Currency.HeroPoints, cost);
    }

    /// <summary>
    /// A piece is craftable when it is below maximum, has not already been raised past the overall
    /// level, its hero point cost is affordable and the inventory covers its next-level recipe. At
    /// maximum it returns false before any cost lookup.
    /// </summary>
    public bool IsGearCraftable(string characterProtoId, string gearProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        if(IsMaxLevel(characterProtoId, gearProtoId, profile))
        {
            return false;
        }
        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;
        List<Currency> cost = new List<Currency>();
        cost.Add(GetGearCraftingCost(characterProtoId, gearProtoId, profile));

        bool isGearCrafted = IsGearCrafted(characterProtoId, gearProtoId, profile);
        bool canAfford = profile.CanAfford(cost);
        bool canfulfillRecipe = profile.InventoryManager.CanFulfillGearRecipe(gearProtoId, newGearLevel);

        return !isGearCrafted && canAfford && canfulfillRecipe;
    }

    /// <summary>
    /// Runs the same test as IsGearCraftable without the affordability check, so it tells only
    /// whether the materials are in place.
    /// </summary>
    public bool GearHaveAllMaterial(string characterProtoId, string gearProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        if (IsMaxLevel(characterProtoId, gearProtoId, profile))
        {
            return false;
        }
        int newGearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId) + 1;
        List<Currency> cost = new List<Currency>();
        cost.Add(GetGearCraftingCost(characterProtoId, gearProtoId, profile));

        bool isGearCrafted = IsGearCrafted(characterProtoId, gearProtoId, profile);
        bool canfulfillRecipe = profile.InventoryManager.CanFulfillGearRecipe(gearProtoId, newGearLevel);

        return !isGearCrafted && canfulfillRecipe;
    }

    /// <summary>
    /// With GearLevel 2, a piece at level 3 is crafted and a piece at level 2 is not.
    /// </summary>
    public bool IsGearCrafted(string characterProtoId, string gearProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        return characterInstance.GetPieceOfGearLevel(gearProtoId) > characterInstance.GearLevel;
    }

    /// <summary>
    /// Maps a slot index to the gear proto id at that position in the character's gear list. A
    /// missing character, or an index at or past the list length, logs an error and returns an
    /// empty string instead of throwing.
    /// </summary>
    public string GetGearProtoId(string characterProtoId, int index, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        if(characterInstance == null)
        {
            LoggingManager.LogError(string.Format("HeroGearController : GetGearProtoId the character is null. CharacterProtoID {0} ", characterProtoId));
            return string.Empty;
        }
        if(characterInstance.Gear.Count <= index)
        {
            LoggingManager.LogError(string.Format("HeroGearController : GetGearProtoId the index {0} is higher than the gear count {1}", index, characterInstance.Gear.Count));
            return string.Empty;
        }
        return characterInstance.Gear[index];
    }

    public string GetGearName(string gearProtoId)
    {
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);
        return gearProto.Name;
    }

    /// <summary>
    /// The overall level can rise only when it is below maximum, the cost is affordable, the
    /// character meets the level and rank required for the next gear level, and every piece sits
    /// exactly at that next level. With GearLevel 2, all pieces must be at 3, and one piece still
    /// at 2 blocks it. For an empty gear list TrueForAll returns true, so the other conditions
    /// decide.
    /// </summary>
    public bool CanLevelUpGear(string characterProtoId, IProfile profile)
    {
        if(IsMaxLevel(characterProtoId, profile))
        {
            return false;
        }
        CharacterInstance character = GetCharacterInstance(characterProtoId, profile);
        
        int nextGearLevel = character.GearLevel + 1;

        List<Currency> cost = new List<Currency>();
        cost.Add(GetGearLevelUpCost(characterProtoId, profile));

        int requiredCharacterLevel = _progressionData.GearLevelData.GetCharacterLevelReq(nextGearLevel);
        int requiredCharacterRank = _progressionData.GearLevelData.GetCharacterRankReq(nextGearLevel);

        bool AreAllGearCrafted = character.Gear.TrueForAll(
            delegate(string gearProtoId)
            {
                return character.GetPieceOfGearLevel(gearProtoId) == nextGearLevel;
            } );
        
        bool canAfford = profile.CanAfford(cost);
        bool charHasRequiredLevel = character.Level >= requiredCharacterLevel;
        bool charHasRequiredRank = character.Rank >= requiredCharacterRank;

        return canAfford && charHasRequiredLevel && charHasRequiredRank
            && AreAllGearCrafted;
    }

    /// <summary>
    /// Reads the character level required for GearLevel + 1 without checking the maximum first.
    /// </summary>
    public int GetCharacterLevelRequiredForNextGear(string characterProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        int nextGearLevel = characterInstance.GearLevel + 1;

        return _progressionData.GearLevelData.GetCharacterLevelReq(nextGearLevel);
    }

    public int GetCharacterLevel(string characterProtoId, IProfile profile)
    {
        CharacterInstance character = GetCharacterInstance(characterProtoId, profile);
        return character.Level;
    }

    public int GetCurrentGearLevel(string characterProtoId, IProfile profile)
    {
        CharacterInstance character = GetCharacterInstance(characterProtoId, profile);
        return character.GearLevel;
    }

    public int GetCurrentGearSlotLevel(string characterProtoId, string gearProtoId, IProfile profile)
    {
        CharacterInstance character = GetCharacterInstance(characterProtoId, profile);
        return character.GetPieceOfGearLevel(gearProtoId);
    }

	/// <summary>
	/// Requests an overall gear level-up for the character in the stored profile. On success it
	/// queues GearLeveledUp before calling the caller's callback, which may be null. A failure goes
	/// straight to failureCallback.
	/// </summary>
	public void LevelUpGear(string characterProtoId, Action<Json.Value> successCallback, Action<string> failureCallback)
    {
        CharacterInstance character = GetCharacterInstance(characterProtoId, _profile);
        _profile.PerformCharacterGearLevelUp(character.ID, (Json.Value response) => {
            RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(GearLeveledUp, characterProtoId));
            if (successCallback != null)
                successCallback(response);
        } , failureCallback);
    }

    /// <summary>
    /// Requests a single piece level-up and passes both callbacks through unchanged; unlike
    /// LevelUpGear, it queues no event.
    /// </summary>
    public void LevelUpGearPiece(string characterProtoId, string gearProtoId, Action<Json.Value> successCallback, Action<string> failureCallback)
    {
        CharacterInstance character = GetCharacterInstance(characterProtoId, _profile);
        _profile.PerformCharacterGearPieceLevelUp(character.ID, gearProtoId,
            successCallback, failureCallback);
    }

    /// <summary>
    /// Every method looks the character up here. All callers except GetGearProtoId use the result
    /// directly, so the character must exist in the given profile.
    /// </summary>
    private CharacterInstance GetCharacterInstance(string characterProtoID, IProfile profile)
    {
        return profile.CharacterManager.GetCharacterByProtoId(characterProtoID);
    }

    /// <summary>
    /// Reads a piece's stats at one level and keeps only positive values, so a stat defined as 0 is
    /// left out. Each kept entry takes the HeroStat from its StatPrototype.
    /// </summary>
    private List<GearStats> GetGearStats(string gearProtoId, int gearPieceLevel)
    {
        List<GearStats> retVal = new List<GearStats>();
        
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);
        GearRankData gearLevelDataBefore = gearProto.GetGearRankData(gearPieceLevel);

        foreach (KeyValuePair<HeroStat, float> entry in gearLevelDataBefore.Stats)
        {
            StatPrototype statProto = CombatUtils.GetPrototypeFromHeroStat(entry.Key);

            float statTmpValue = 0;

            gearLevelDataBefore.Stats.TryGetValue(entry.Key, out statTmpValue);
            if (statTmpValue > 0)
            {
                GearStats stats = new GearStats(statProto.HeroStat, statTmpValue);
                retVal.Add(stats);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Applies the same positive-value filter as GetGearStats but returns only the keys, so
    /// GetGearStatsKey shows the same stats GetGearStats would list for that level.
    /// </summary>
    private List<HeroStat> GetGearStatsName(string gearProtoId, int gearPieceLevel)
    {
        List<HeroStat> keys = new List<HeroStat>();
        
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);
        GearRankData gearLevelDataBefore = gearProto.GetGearRankData(gearPieceLevel);
        foreach (KeyValuePair<HeroStat, float> entry in gearLevelDataBefore.Stats)
        {
            StatPrototype statProto = CombatUtils.GetPrototypeFromHeroStat(entry.Key);

            float statTmpValue = 0;

            gearLevelDataBefore.Stats.TryGetValue(entry.Key, out statTmpValue);
            if (statTmpValue > 0)
            {
                keys.Add(statProto.HeroStat);
            }
        }

        return keys;
    }

    /// <summary>
    /// Searches the level's stat map for one key and returns 0 when it is absent. Unlike the two
    /// readers above, it does not drop values of zero or less.
    /// </summary>
    private float GetGearStatForKey(string gearProtoId, int gearPieceLevel, HeroStat name)
    {
        float statValue = 0;
        GearPrototype gearProto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);
        GearRankData gearLevelDataBefore = gearProto.GetGearRankData(gearPieceLevel);
        foreach (KeyValuePair<HeroStat, float> entry in gearLevelDataBefore.Stats)
        {
            if (entry.Key == name)
            {
                gearLevelDataBefore.Stats.TryGetValue(entry.Key, out statValue);
                break;
            }
        }
        return statValue;
    }

    /// <summary>
    /// Returns true at the first gear piece that passes IsGearCraftable, and false for an empty
    /// gear list.
    /// </summary>
    public bool IsOneGearCraftable(string characterProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        foreach(string gearProtoId in characterInstance.Gear)
        {
            if(IsGearCraftable(characterProtoId, gearProtoId, profile))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Overall maximum: true once GearLevel reaches or passes the maximum from the progression
    /// data.
    /// </summary>
    public bool IsMaxLevel(string characterProtoId, IProfile profile)
    {
        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        return _progressionData.GearLevelData.GetGearMaxLevel() <= characterInstance.GearLevel;
    }

    /// <summary>
    /// Per-piece maximum: also true whenever the overall level is at maximum, so every piece counts
    /// as maxed then, even one whose own level is lower.
    /// </summary>
    public bool IsMaxLevel(string characterProtoId, string gearProtoId, IProfile profile)
    {
        if (IsMaxLevel(characterProtoId, profile))
        {
            return true;
        }

        CharacterInstance characterInstance = GetCharacterInstance(characterProtoId, profile);
        int gearLevel = characterInstance.GetPieceOfGearLevel(gearProtoId);

        return gearLevel >= _progressionData.GearLevelData.GetGearMaxLevel();
    }
}
