/*
 * Holds the saved progression of one owned character: rank, XP, level, gear levels, move upgrades,
 * trained abilities, NPC stat multipliers and AI overrides. It reads and writes that state as JSON
 * and derives combat stats from it. Setup supplies the asset manager and proto DB, and Load then
 * reads the JSON and resolves rank stat data, the view entry, the move list and summed gear
 * bonuses. The stat getters combine the rank and level table value, the NPC multiplier for that
 * stat and the flat gear bonus. GenerateCachedData copies the finished state into a CachedData
 * snapshot that combat simulation can read without going back to the character.
 * SimpleCharacterInstance is a lighter variant that keeps only id, proto id, rank and view entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains the data and logic for a single owned character.
/// </summary>
public class CharacterInstance
{
    public static readonly string ServerCharacterController = "CharacterController";

    /// <summary>
    /// JSON keys for the per-move-type AI ability overrides. Save writes these names and
    /// SetupAIAbilityProfileOverrides reads the same names back, so renaming one of them stops
    /// saved overrides from loading.
    /// </summary>
    private static readonly string AIBasicAbilityOverride = "AIBasicAbilityOverride";
    private static readonly string AIHeavyAbilityOverride = "AIHeavyAbilityOverride";
    private static readonly string AISuperAbilityOverride = "AISuperAbilityOverride";

    /// <summary>
    /// Call this only after Load. CachedData.Setup reads the rank data, view entry, gear cache,
    /// move upgrades and AI overrides, and these are only populated by Load.
    /// </summary>
    public CachedData GenerateCachedData()
    {
        CachedData cachedData = new CachedData();
        cachedData.Setup(this);

        return cachedData;
    }

    /// <summary>
    /// Lighter form of a character that keeps only id, proto id, rank and view entry. Its members
    /// are virtual so that subclasses can change how it is set up, loaded and how it finds its
    /// prototype.
    /// </summary>
    public class SimpleCharacterInstance
    {
        protected string _id = string.Empty;
        protected string _protoId = string.Empty;

        protected AssetManager _assetManager;
        protected ProtoDBManager _protoDB;

        protected HeroStatsData.HeroStatsRankData _heroStatsRankData;
        protected CharacterViewData.CharacterViewEntry _characterViewEntry;

        protected CharacterPrototype _proto;
        protected int _rank;

        public string ProtoId
        {
            get { return _protoId; }
        }

        public int Rank
        {
            get { return _rank; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return GetPrototype().name; }
        }

        public CharacterViewData.CharacterViewEntry ViewEntry
        {
            get { return _characterViewEntry; }
        }

        /// <summary>
        /// Stores the managers and drops the cached prototype, so the next GetPrototype call
        /// resolves it again. globalConfigs is not kept.
        /// </summary>
        public virtual void Setup(AssetManager assetManager, ProtoDBManager protoDB, GlobalConfigManager globalConfigs)
        {
            _assetManager = assetManager;
            _protoDB = protoDB;

            _proto = null;
        }

        /// <summary>
        /// A null JSON value leaves every field unchanged. Otherwise it reads ID, ProtoID and Rank,
        /// clears the cached prototype and fetches the view entry for the new proto and rank, so
        /// progressionManager must not be null.
        /// </summary>
        public virtual void Load(CharacterAttributeIndex cache, Json.Value jsonValue, ProgressionDataManager progressionManager)
        {
            if (jsonValue.IsNull) return;

            _id = jsonValue["ID"].AsString;
            _protoId = jsonValue["ProtoID"].AsString;

            _proto = null;
            _rank = jsonValue["Rank"].AsInt;


            CharacterViewData characterViewData = progressionManager.CharacterViewData;
            _characterViewEntry = characterViewData.GetViewData(_protoId, _rank);
        }

        /// <summary>
        /// Resolves the prototype through the global RalveRen proto DB on first use and keeps it
        /// until Setup or Load clears it. The stored _protoDB is not consulted here.
        /// </summary>
        public virtual CharacterPrototype GetPrototype()
        {
            if (_proto == null)
                _proto = RalveRen.Instance.GetProtoDB().GetPrototype<CharacterPrototype>(_protoId);

            return _proto;
        }

        /// <summary>
        /// Ranks above the heroic cap are counted again from the cap. With maximumHeroicRank at 7,
        /// rank 9 displays as 2, while rank 7 and below display unchanged.
        /// </summary>
        public virtual int GetDisplayRank(GlobalConfigManager globalConfig)
        {
            int maximumHeroicRank = globalConfig.maximumHeroicRank;

            if (Rank > maximumHeroicRank)
                return Rank - maximumHeroicRank;

            return Rank;
        }


    }
    #region CachedData
    /// <summary>
    /// Cached data is used to simulate combat.  It has no memory references
    /// to any managed object, so it's ok if it gets cleared by a LoaderContainer change.
    /// </summary>
    public class CachedData
    {
        /// <summary>
        /// Setup fills every field once. Until it runs the collections are null, so Setup must come
        /// before any getter.
        /// </summary>
        private string _id;
        private string _protoId;
        private List<MoveUpgradeInfo> _moveUpgrades;
        private int _rank;
        /// <summary>
        /// This snapshot's own copy of the character's summed gear bonuses, so later gear changes
        /// on the character do not alter it.
        /// </summary>
        private Dictionary<HeroStat, float> _gearStatsCache;
        private HeroStatsData.HeroStatsEntry _heroStats;
        private int _level;
        private string _aiProfileId;
        private string _name;
        //Cached base HP value, since the NPCScaling can affect Stanima which affects HP.
        private float _baseHP;
        /// <summary>
        /// Unlike the other collections, this is the character's own gear dictionary rather than a
        /// copy. Gear level changes on the character therefore show up in GetPieceOfGearLevel here.
        /// </summary>
        private Dictionary<string, int> _gear;
        private float _npcStaminaModMultiplier;
        private float _npcStrengthModMultiplier;
        private float _npcAgilityModMultiplier;
        private float _npcIntelligenceModMultiplier;
        private string _modelPrefabAsset;
        private float _modelScale;
        private BattleManager.DamageType _damageType;
        private string _destroyedPrefabName;
        private bool _hideModelOnDestroy;
        private List<string> _defenderDestroyedEffectSets;
        /// <summary>
        /// Copied from the global config at Setup time. When it is set, base HP comes from _baseHP
        /// instead of the rank's HP table value.
        /// </summary>
        private bool enableHPFix;
        private IntRGBColor _statusOverrideColor;
        private bool _shouldHideModelOnDestroy;
        private List<string> _attackerDestroyedEffectSets;

        public Dictionary<string, int> Gear { get { return _gear; } }

        public float NPCStaminaModMultiplier { get { return _npcStaminaModMultiplier; } set { } }
        public float NPCStrengthModMultiplier { get { return _npcStrengthModMultiplier; } set { } }
        public float NPCAgilityModMultiplier { get { return _npcAgilityModMultiplier; } set { } }
        public float NPCIntelligenceModMultiplier { get { return _npcIntelligenceModMultiplier; } set { } }
        public string ModelPrefabAsset { get { return _modelPrefabAsset; } }

        public float ModelScale { get { return _modelScale; } }

        public BattleManager.DamageType DamageType { get { return _damageType; } }

        public string DestroyedPrefabName { get { return _destroyedPrefabName; } }

        public bool HideModelOnDestroy { get { return _hideModelOnDestroy; } }

        public List<string> DefenderDestroyedEffectSets
        {
            get
            {
                return _defenderDestroyedEffectSets;
            }
        }


        public HeroStatsData.HeroStatsEntry EditorHeroStats { get { return null; } }

        /// <summary>
        /// A stat with no entry yields 0. The character's cache has an entry for every HeroStat
        /// after Load, so lookups on a snapshot made after Load find one.
        /// </summary>
        public float GetGearStat(HeroStat stat)
        {
            float value = 0.0f;
            _gearStatsCache.TryGetValue(stat, out value);
            return value;
        }


        /// <summary>
        /// Takes the table value for the snapshot's rank and level and swaps in _baseHP for HP when
        /// the fix is on. It then applies the NPC multiplier for that stat. HP shares the stamina
        /// multiplier: _baseHP of 120 with a stamina multiplier of 1.5 gives 180. Stats that have
        /// no multiplier pass through unchanged.
        /// </summary>
        public float GetBaseStat(HeroStat stat)
        {
            float baseStat = _heroStats.GetBaseStat(stat, _level);
            if(stat == HeroStat.HP && enableHPFix)
            {
                baseStat = _baseHP;
            }

            if (stat == HeroStat.Stamina || stat == HeroStat.HP)
                baseStat *= _npcStaminaModMultiplier;
            else if (stat == HeroStat.Strength)
                baseStat *= _npcStrengthModMultiplier;
            else if (stat == HeroStat.Agility)
                baseStat *= _npcAgilityModMultiplier;
            else if (stat == HeroStat.Intelligence)
                baseStat *= _npcIntelligenceModMultiplier;

            return baseStat;
        }


        public int Rank { get { return _rank; } }
        public string Id { get { return _id; } }
        public string Name { get { return _name; } }
        public List<MoveUpgradeInfo> MoveUpgrades { get { return _moveUpgrades; } }

        public string GetAIProfileId()
        {
            return _aiProfileId;
        }

        public IntRGBColor StatusOverrideColor
        {
            get { return _statusOverrideColor; }
        }

        public bool ShouldHideModelOnDestroy { get { return _shouldHideModelOnDestroy; } }

        public List<string> AttackerDestroyedEffectSets
        {
            get
            {
                return _attackerDestroyedEffectSets;
            }
        }

        public string ProtoId { get { return _protoId; } }

        /// <summary>
        /// Copies the character's current state field by field. The move upgrade list, the gear
        /// stat cache and both destroyed-effect lists are new collections, so the snapshot keeps
        /// its values if the character changes later. The upgrade entries themselves are the same
        /// objects the character holds.
        /// </summary>
        public void Setup(CharacterInstance character)
        {
            _id = character.ID;
            _rank = character.Rank;

            _moveUpgrades = new List<MoveUpgradeInfo>();
            _level = character._level;

            for (int i = 0; i < character.MoveUpgrades.Count; i++)
            {
                MoveUpgradeInfo upgrade = character.MoveUpgrades[i];
                _moveUpgrades.Add(upgrade);
            }

            // The stat entry is fixed to the character's rank at snapshot time, so GetBaseStat
            // only varies by stat.
            _heroStats = character.HeroStatsRankData.GetHeroStatsForRank(character.Rank);

            _gearStatsCache = new Dictionary<HeroStat, float>();
            foreach (KeyValuePair<HeroStat, float> entry in character.GearStatsCache)
            {
                _gearStatsCache.Add(entry.Key, entry.Value);
            }

            _aiProfileId = character.GetAIProfile();

            _name = character.GetName();

            _npcAgilityModMultiplier = character._npcAgilityModMultiplier;
            _npcStaminaModMultiplier = character._npcStaminaModMultiplier;
            _npcStrengthModMultiplier = character._npcStrengthModMultiplier;
            _npcIntelligenceModMultiplier = character._npcIntelligenceModMultiplier;

            _modelPrefabAsset = character.GetModelPrefabAsset();
            _shouldHideModelOnDestroy = character.GetPrototype().TurnOffMeshesOnDestroy;
            _modelScale = character._characterViewEntry.ModelScale;
            _damageType = character.GetPrototype().damageType;
            _destroyedPrefabName = character.GetPrototype().DestroyedPrefabName;
            _attackerDestroyedEffectSets = new List<string>();
            for (int i = 0; i < character.GetPrototype().AttackerDestroyedEffectSets.Count; i++)
            {
                string effectSetId = character.GetPrototype().AttackerDestroyedEffectSets[i];
                _attackerDestroyedEffectSets.Add(effectSetId);
            }
            _hideModelOnDestroy = character.GetPrototype().TurnOffMeshesOnDestroy;
            _defenderDestroyedEffectSets = new List<string>();
            for (int i = 0; i < character.GetPrototype().DefenderDestroyedEffectSets.Count; i++)
            {
                string effectSetId = character.GetPrototype().DefenderDestroyedEffectSets[i];
                _defenderDestroyedEffectSets.Add(effectSetId);
            }
            _statusOverrideColor = character.GetPrototype().statusOverrideColor;

            _protoId = character.ProtoID;
            _gear = character.GearDictionary;
            // _baseHP is computed whether or not the HP fix flag is raised below. It uses the
            // character's rank, level and stamina gear bonus as of this moment.
            _baseHP = character.GetBaseHP(character._rank, character._level);

            // The flag is raised only when the global instance and its config both exist and the
            // config enables the fix. In every other case it stays false.
            if(RalveRen.Instance != null && RalveRen.Instance.GetGlobalConfig() != null && RalveRen.Instance.GetGlobalConfig().enableHPFix)
            {
                enableHPFix = true;
            }
        }

        /// <summary>
        /// HP multiplier of the rank entry captured at Setup.
        /// </summary>
        public float HPMod { get { return _heroStats.HpMod; } }

        /// <summary>
        /// The total is the base value with its NPC multiplier plus the flat gear bonus, and gear
        /// is not multiplied. For example, a base of 40 with multiplier 1.5 and gear 10 gives 70.
        /// </summary>
        public float GetStat(HeroStat stat)
        {
            float s = GetBaseStat(stat);

            s += GetGearStat(stat);

            return s;
        }

        /// <summary>
        /// Returns 0 for a gear proto id the character does not have.
        /// </summary>
        public int GetPieceOfGearLevel(string gearProtoId)
        {
            int level = 0;
            _gear.TryGetValue(gearProtoId, out level);

            return level;
        }
    }
    #endregion CachedData
    /// <summary>
    /// Contains info about an upgraded move.  Can't store the move directly,
    /// because we may use cached stats when adding an upgraded character,
    /// and the move data can't be cached.
    /// </summary>
    public class MoveUpgradeInfo
    {
        public string MoveId { get; set; }
        public int CommonLevel { get; set; }
        public int AscensionLevel { get; set; }

        /// <summary>
        /// Uses the same three keys that FromJson reads, so a saved upgrade reads back with the
        /// same values.
        /// </summary>
        public Json.Builder ToJson()
        {
            Json.Builder result = new Json.Builder();
            result["MoveId"] = MoveId;
            result["CommonLevel"] = CommonLevel;
            result["AscensionLevel"] = AscensionLevel;
            return result;
        }

        public static MoveUpgradeInfo FromJson(Json.Value v)
        {
            return new MoveUpgradeInfo
            {
                MoveId = v["MoveId"].AsString,
                CommonLevel = v["CommonLevel"].AsInt,
                AscensionLevel = v["AscensionLevel"].AsInt
            };
        }
    }

    public int AscendedTalentPoints
    {
        get { return _ascendedTalentPoints; }
    }

    /// <summary>
    /// Set by Setup and cleared by Teardown. CacheGearStats, GetCombatantPrototype,
    /// GetShardPrototype, the AI ability lookups and OnModelLoaded read them, so these calls need
    /// Setup first.
    /// </summary>
    private AssetManager _assetManager;
    private ProtoDBManager _protoDB;

    private string _id = String.Empty;
    private string _protoId = String.Empty;

    /// <summary>
    /// Trained abilities are written by Save and replaced by Load. Bonus abilities are only ever
    /// cleared here.
    /// </summary>
    private List<string> _trainedAbilities = new List<string>();
    private List<string> _bonusAbilities = new List<string>();

    /// <summary>
    /// Per-proto rank table resolved in Load. Every base stat, HP, HPMod and shard lookup goes
    /// through it, so those calls need Load first.
    /// </summary>
    private HeroStatsData.HeroStatsRankData _heroStatsRankData;
    private CharacterViewData.CharacterViewEntry _characterViewEntry;

    private CharacterPrototype _proto;
    private int _rank;
    private long _xp;
    private int _level;
    private int _gearLevel;
    //The date stoped training for a character
    private long _lastUpdated;
    private long _lastBattle;

    //level of pieces of gear indexed by the piece's proto id
    private Dictionary<string, int> _gear = new Dictionary<string, int>();
    //cache of the total stat bonus for gear by gear level
    private Dictionary<HeroStat, float> _gearStatsCache = new Dictionary<HeroStat, float>();

    /// <summary>
    /// Optional AI profile from save data. Empty means GetAIProfile falls back to the prototype's
    /// profile.
    /// </summary>
    private string _aiProfile = string.Empty;
    /// <summary>
    /// Indexed by the integer value of AbilityMoveType. It is null until Load builds it.
    /// </summary>
    private string[] _aiAbilityProfileOverrides;

    /// <summary>
    /// Note that the *instance* stores a list of valid move models for the
    /// character.  Part of the reason for this is that we need to remember
    /// which upgrades the NPCs had, and need to cache move.  We can't cache
    /// a move, but we can remember the upgrade levels, and recreate the moves
    /// from the protos to get the appropriate move.  Part of the reason for
    /// this is that we don't want to store the whole upgrade list in the proto.
    /// /// </summary>
    public List<MoveModel> moveList;
    /// <summary>
    /// Holds upgrades read from MoveUpgrades followed by those derived from NPC level keys, in that
    /// order.
    /// </summary>
    private List<MoveUpgradeInfo> _moveUpgrades = new List<MoveUpgradeInfo>();
    private int _ascendedTalentPoints;
    private bool enableHPFix;
    /// <summary>
    /// These default to 1.0 so that stats pass through unscaled when no multiplier is stored. Load
    /// also falls back to 1.0 for any absent key.
    /// </summary>
    private float _npcStaminaModMultiplier = 1.0f;
    private float _npcStrengthModMultiplier = 1.0f;
    private float _npcAgilityModMultiplier = 1.0f;
    private float _npcIntelligenceModMultiplier = 1.0f;

    public CharacterInstance()
    {
    }

    /// <summary>
    /// The live cache, not a copy. CachedData.Setup copies its entries.
    /// </summary>
    public Dictionary<HeroStat, float> GearStatsCache
    {
        get { return _gearStatsCache; }
    }

    public string ID { get { return _id; } }
    public string ProtoID { get { return _protoId; } }
    public int Rank { get { return _rank; } }
    public long XP { get { return _xp; } }
    public long LastUpdated { get { return _lastUpdated; } }
    public long LastBattle { get { return _lastBattle; } }

    public string[] AIAbilityProfileOverrides
    {
        get { return _aiAbilityProfileOverrides; }
    }

    /// <summary>
    /// Returns a fresh list of the owned gear proto ids, so editing the list does not change the
    /// character.
    /// </summary>
    public List<string> Gear
    {
        get { return new List<string>(_gear.Keys); }
    }

    /// <summary>
    /// The live gear dictionary. CachedData.Setup keeps this same reference.
    /// </summary>
    public Dictionary<string, int> GearDictionary
    {
        get { return _gear; }
    }

    public CharacterViewData.CharacterViewEntry ViewEntry
    {
        get { return _characterViewEntry; }
    }

    public HeroStatsData.HeroStatsRankData HeroStatsRankData
    {
        get { return _heroStatsRankData; }
    }

    public List<MoveUpgradeInfo> MoveUpgrades
    {
        get { return _moveUpgrades; }
    }

    [Json.NonParsable]
    public int Level { get { return _level; } }

    [Json.NonParsable]
    public int GearLevel { get { return _gearLevel; } }

    /// <summary>
    /// These stat properties report base stats only, NPC multiplier included but without gear
    /// bonuses. GetStat gives the total.
    /// </summary>
    [Json.NonParsable]
    public float Strength { get { return GetBaseStat(HeroStat.Strength); } }

    [Json.NonParsable]
    public float AttackMod { get { return GetBaseStat(HeroStat.AtkMod); } }

    [Json.NonParsable]
    public float Agility { get { return GetBaseStat(HeroStat.Agility); } }

    [Json.NonParsable]
    public float DRMod { get { return GetBaseStat(HeroStat.DRMod); } }

    [Json.NonParsable]
    public float Stamina { get { return GetBaseStat(HeroStat.Stamina); } }

    [Json.NonParsable]
    public float Intelligence { get { return GetBaseStat(HeroStat.Intelligence); } }

    /// <summary>
    /// HP multiplier for the current rank, read directly from the rank table.
    /// </summary>
    [Json.NonParsable]
    public float HPMod { get { return _heroStatsRankData.GetHeroStatsForRank(Rank).HpMod; } }

    public float HealMod { get { return GetBaseStat(HeroStat.HealMod); } }

    public float HitChanceMod { get { return GetBaseStat(HeroStat.HitChanceMod); } }


    /// <summary>
    /// Includes gear bonuses, because GetMaxHP goes through GetStat.
    /// </summary>
    [Json.NonParsable]
    public int MaxHP { get { return GetMaxHP(_rank, _level); } }

    /// <summary>
    /// Writes the progression fields, gear levels keyed by gear proto id, move upgrades, trained
    /// abilities, AI overrides, NPC multipliers and the AI profile. Bonus abilities and moveList
    /// are not saved: Load clears the first and rebuilds the second from the prototype.
    /// </summary>
    public Json.Builder Save()
    {
        Json.Builder result = new Json.Builder();
        result["ID"] = _id;
        result["ProtoID"] = _protoId;
        result["Rank"] = _rank;
        result["XP"] = _xp;
        result["Level"] = _level;
        result["Gear"] = new Json.Builder();
        result["GearLevel"] = _gearLevel;
        result["AscendedTalentPoints"] = _ascendedTalentPoints;
        result["LastUpdated"] = _lastUpdated;
        result["LastBattle"] = _lastBattle;

        foreach (KeyValuePair<string, int> gear in _gear)
        {
            string pieceOfGearId = gear.Key;
            int level = gear.Value;
            result["Gear"][pieceOfGearId] = level;
        }

        for (int i = 0; i < _moveUpgrades.Count; i++)
        {
            result["MoveUpgrades"][i] = _moveUpgrades[i].ToJson();
        }

        for (int i = 0; i < _trainedAbilities.Count; i++)
        {
            result["TrainedAbilities"][i] = _trainedAbilities[i];
        }

        // The overrides array is null until Load runs, so a character that was never loaded omits
        // these keys. Only the Basic, Heavy and Super slots are saved.
        if (_aiAbilityProfileOverrides != null)
        {
            result[AIBasicAbilityOverride] = _aiAbilityProfileOverrides[(int)CombatAbility.AbilityMoveType.Basic];
            result[AIHeavyAbilityOverride] = _aiAbilityProfileOverrides[(int)CombatAbility.AbilityMoveType.Heavy];
            result[AISuperAbilityOverride] = _aiAbilityProfileOverrides[(int)CombatAbility.AbilityMoveType.Super];
        }

        result["StaminaMod"] = _npcStaminaModMultiplier;
        result["StrengthMod"] = _npcStrengthModMultiplier;
        result["AgilityMod"] = _npcAgilityModMultiplier;
        result["IntelligenceMod"] = _npcIntelligenceModMultiplier;
        result["AIProfileOverride"] = _aiProfile;

        return result;
    }

    /// <summary>
    /// Later steps depend on this order. Progression fields come first, then the gear levels and
    /// their summed bonuses, the saved move upgrades and the trained abilities. After that it
    /// resolves the rank data and view entry, builds the move list from the prototype, adds NPC
    /// move upgrades that depend on that list, and finally reads the multipliers, AI profile and
    /// overrides. A null JSON value leaves everything unchanged.
    /// </summary>
    public void Load(CharacterAttributeIndex cache, Json.Value jsonValue, ProgressionDataManager progressionManager)
    {
        if (jsonValue.IsNull) return;

        _id = jsonValue["ID"].AsString;
        _protoId = jsonValue["ProtoID"].AsString;
        _proto = null;
        _rank = jsonValue["Rank"].AsInt;
        _xp = jsonValue["XP"].AsLong;
        _level = jsonValue["Level"].AsInt;
        _gearLevel = jsonValue["GearLevel"].AsInt;
        _ascendedTalentPoints = jsonValue["AscendedTalentPoints"].AsInt;
        _lastUpdated = jsonValue["LastUpdated"].AsLong;
        _lastBattle = jsonValue["LastBattle"].AsLong;

        Json.Value gear = jsonValue["Gear"];
        // Cleared first so that reloading the same instance replaces the gear instead of merging
        // with it.
        _gear.Clear();
        gear.ForeachObject((pieceOfGearId, level) =>
            {
                _gear[pieceOfGearId] = level.AsInt;
            }
        );

        // Gear bonuses are summed using _protoDB. If Setup has not supplied the proto DB before
        // Load, every gear bonus stays 0.
        CacheGearStats();

        Json.Value moveUpgrades = jsonValue["MoveUpgrades"];
        _moveUpgrades.Clear();
        // Sizes the list to the JSON array; NPC upgrades appended afterwards can grow it further.
        _moveUpgrades.Capacity = moveUpgrades.Size;
        moveUpgrades.ForeachArray((i, v) =>
        {
            _moveUpgrades.Add(MoveUpgradeInfo.FromJson(v));
        });

        Json.Value trainedAbilities = jsonValue["TrainedAbilities"];
        _trainedAbilities.Clear();
        _trainedAbilities.Capacity = trainedAbilities.Size;
        trainedAbilities.ForeachArray((i, v) =>
        {
            _trainedAbilities.Add(v.AsString);
        });

        _bonusAbilities.Clear();

        HeroStatsData heroStatsData = progressionManager.HeroStatsData;
        // Rank data is keyed only by proto id, and the specific rank is chosen later on each stat
        // call.
        _heroStatsRankData = heroStatsData.GetHeroStatsRankData(_protoId);

        CharacterViewData characterViewData = progressionManager.CharacterViewData;
        _characterViewEntry = characterViewData.GetViewData(_protoId, _rank);

        MoveData moveData = progressionManager.MoveData;
        // The prototype resolves through the global proto DB. Its synergy list decides which moves
        // the character has, and ProcessNpcMoveUpgrades walks the resulting moveList, so that list
        // must be built first.
        CharacterPrototype proto = GetPrototype();
        DebugUtils.Assert(proto != null, "Unable to find proto for ", _protoId);
        moveList = moveData.GetMoveDataFromSynergyList(proto.Synergies);

        //Load the move upgrades for NPCs
        ProcessNpcMoveUpgrades(jsonValue);

        //Load the npc scaling
        _npcStaminaModMultiplier = Json.Converter.AsFloat(jsonValue["StaminaMod"], 1.0f);
        _npcStrengthModMultiplier = Json.Converter.AsFloat(jsonValue["StrengthMod"], 1.0f);
        _npcAgilityModMultiplier = Json.Converter.AsFloat(jsonValue["AgilityMod"], 1.0f);
        _npcIntelligenceModMultiplier = Json.Converter.AsFloat(jsonValue["IntelligenceMod"], 1.0f);
        // An absent key gives an empty string, which makes GetAIProfile use the prototype's
        // profile.
        _aiProfile = Json.Converter.AsString(jsonValue["AIProfileOverride"], string.Empty);

        // Rebuilt on every Load, so overrides from an earlier load do not carry over.
        SetupAIAbilityProfileOverrides(jsonValue);

        if (RalveRen.Instance != null && RalveRen.Instance.GetGlobalConfig() != null && RalveRen.Instance.GetGlobalConfig().enableHPFix)
        {
            enableHPFix = true;
        }
    }

    /// <summary>
    /// For each move in moveList it looks up a common level and an ascension level from NPC-style
    /// keys. It appends an upgrade only when either level is non-zero. These entries are added
    /// after the ones read from MoveUpgrades and are not merged with them.
    /// </summary>
    private void ProcessNpcMoveUpgrades(Json.Value data)
    {
        for (int i = 0; i < moveList.Count; i++)
        {
            MoveModel move = moveList[i];
            int commonLevel = GetNpcUpgradeLevel(data, move.AbilityType, false);
            int legendaryLevel = GetNpcUpgradeLevel(data, move.AbilityType, true);

            if (commonLevel != 0 || legendaryLevel != 0)
            {
                MoveUpgradeInfo upgrade = new MoveUpgradeInfo
                {
                    MoveId = move.Id,
                    CommonLevel = commonLevel,
                    AscensionLevel = legendaryLevel,
                };
                _moveUpgrades.Add(upgrade);
            }
        }
    }

    /// <summary>
    /// Builds a key from the move type and tier. For a Basic move with legendary false, it checks
    /// "BasicCommonLevel" and then "AllCommonLevel". A per-move key that is present but set to 0
    /// falls through to the "All" key, and when neither key exists the result is 0.
    /// </summary>
    private int GetNpcUpgradeLevel(Json.Value data, CombatAbility.AbilityMoveType moveType, bool legendary)
    {
        string moveTypeString = moveType.ToString();
        string commonLegendaryString = legendary ? "Legendary" : "Common";
        string moveKey = moveTypeString + commonLegendaryString + "Level";
        string globalKey = "All" + commonLegendaryString + "Level";

        int level = 0;
        if (data.MemberNames.Contains(moveKey) && data[moveKey].AsInt != 0)
        {
            level = data[moveKey].AsInt;
        }
        else if (data.MemberNames.Contains(globalKey))
        {
            level = data[globalKey].AsInt;
        }

        return level;
    }

    /// <summary>
    /// Rebuilds the gear bonus totals from scratch. Every HeroStat is first set to 0, and then the
    /// stats of each piece's rank data at its current level are added in. With two pieces giving
    /// Strength 5 and 8, the Strength entry ends at 13. Pieces that cannot be resolved are skipped
    /// and never stop the loop.
    /// </summary>
    private void CacheGearStats()
    {
        HeroStat[] heroStats = (HeroStat[]) Enum.GetValues(typeof(HeroStat));
        _gearStatsCache.Clear();
        for (int i = 0; i < heroStats.Length; i++)
        {
            _gearStatsCache[heroStats[i]] = 0.0f;
        }


        foreach (KeyValuePair<string, int> gear in _gear)
        {
            string gearProtoId = gear.Key;
            int gearLevel = gear.Value;
            // An empty id is logged as a data error and skipped.
            if (String.IsNullOrEmpty(gearProtoId))
            {
                LoggingManager.LogError("Data Error: gear protoId is null or empty");
                continue;
            }

            // Pieces at level 0 or below, and any piece when there is no proto DB, are skipped
            // without logging.
            if(gearLevel <= 0 || _protoDB == null)
            {
                continue;
            }

            GearPrototype proto = _protoDB.GetPrototype<GearPrototype>(gearProtoId);
            if(proto == null)
            {
                LoggingManager.LogError("Data Error: no gear prototype for gear protoID: " + gearProtoId);
                continue;
            }

            GearRankData rankData = proto.GetGearRankData(gearLevel);

            if (rankData == null || rankData.Stats == null)
            {
                LoggingManager.LogError("Data Error: no gear rank data for gearProtoId: " + gearProtoId + " level: " + gearLevel);
                continue;
            }

            // Adds only the stats present in this piece's rank data, and the bonuses of every
            // piece stack.
            for (int i = 0; i < heroStats.Length; i++)
            {
                HeroStat stat = heroStats[i];
                float gearStat = 0.0f;
                if (rankData.Stats.TryGetValue(stat, out gearStat))
                {
                    _gearStatsCache[stat] += gearStat;
                }
            }

        }
    }

    private void SetupAIAbilityOverride(Json.Value v, CombatAbility.AbilityMoveType moveType, string overrideType)
    {
        _aiAbilityProfileOverrides[(int)moveType] = v[overrideType].AsString;
    }

    /// <summary>
    /// Starts from twelve empty slots, one per possible AbilityMoveType value. It then fills the
    /// Basic, Heavy and Super slots from their JSON keys, so every other slot always stays empty.
    /// </summary>
    private void SetupAIAbilityProfileOverrides(Json.Value v)
    {
        _aiAbilityProfileOverrides = new string[12];
        for (int i = 0; i < _aiAbilityProfileOverrides.Length; i++)
        {
            _aiAbilityProfileOverrides[i] = string.Empty;
        }

        SetupAIAbilityOverride(v, CombatAbility.AbilityMoveType.Basic, AIBasicAbilityOverride);
        SetupAIAbilityOverride(v, CombatAbility.AbilityMoveType.Heavy, AIHeavyAbilityOverride);
        SetupAIAbilityOverride(v, CombatAbility.AbilityMoveType.Super, AISuperAbilityOverride);
    }

    /// <summary>
    /// Stores the managers and drops the cached prototype. It must run before Load for gear bonuses
    /// to be summed.
    /// </summary>
    public void Setup(AssetManager assetManager, ProtoDBManager protoDB, GlobalConfigManager globalConfigs)
    {
        _assetManager = assetManager;
        _protoDB = protoDB;

        _proto = null;
    }

    /// <summary>
    /// Drops the manager references and the cached prototype. GetPrototype can still resolve
    /// afterwards through the global instance, but calls that use _protoDB or _assetManager need
    /// Setup again.
    /// </summary>
    public void Teardown()
    {
        _assetManager = null;
        _protoDB = null;

        _proto = null;

        _bonusAbilities.Clear();
    }

    public CharacterPrototype GetPrototype()
    {
        if (_proto == null)
            _proto = RalveRen.Instance.GetProtoDB().GetPrototype<CharacterPrototype>(_protoId);

        return _proto;
    }

    /// <summary>
    /// Finds the combatant prototype named by the character prototype, using the proto DB stored by
    /// Setup.
    /// </summary>
    public CombatantPrototype GetCombatantPrototype()
    {
        CharacterPrototype proto = GetPrototype();

        CombatantPrototype combatantPrototype = _protoDB.GetPrototype<CombatantPrototype>(proto.combatantProtoID);

        return combatantPrototype;
    }

    public int GetDisplayRank(GlobalConfigManager globalConfig)
    {
        int maximumHeroicRank = globalConfig.maximumHeroicRank;

        if (Rank > maximumHeroicRank)
            return Rank - maximumHeroicRank;

        return Rank;
    }

    /// <summary>
    /// globalConfig is not read; the rank cap comes from the per-proto stat data.
    /// </summary>
    public int GetMaxRank(GlobalConfigManager globalConfig, ProgressionDataManager progressionData)
    {
        return progressionData.HeroStatsData.GetMaxRank(_protoId);
    }

    public bool IsMaxRank(GlobalConfigManager globalConfig, ProgressionDataManager progressionData)
    {
        // Compares exactly against the cap, so a rank above the cap would not count as maximum.
        return Rank == GetMaxRank(globalConfig, progressionData);
    }

    /// <summary>
    /// True only when the rank equals the heroic cap exactly. Once the rank is past the cap,
    /// IsAscended is true instead.
    /// </summary>
    public bool IsReadyToAscend(GlobalConfigManager globalConfig)
    {
        int maximumHeroicRank = globalConfig.maximumHeroicRank;
        return Rank == maximumHeroicRank;
    }

    public bool IsAscended(GlobalConfigManager globalConfig)
    {
        int maximumHeroicRank = globalConfig.maximumHeroicRank;
        return Rank > maximumHeroicRank;
    }

    /// <summary>
    /// Computes the full stat, base plus gear, and rounds it with Helpers.RoundToInt.
    /// </summary>
    public int GetStatAsInt(HeroStat stat, int rank, int level)
    {
        return Helpers.RoundToInt(GetStat(stat, rank, level));
    }

    public int GetStatAsInt(HeroStat stat)
    {
        return Helpers.RoundToInt(GetStat(stat, _rank, _level));
    }

	public int GetPower()
	{
		return GetPower(Rank, Level);
	}
	
	/// <summary>
	/// Gathers nine totals at the given rank and level and passes them to
	/// CombatUtils.GetPowerFromStatsV2. The gear part of each total is the current gear, whatever
	/// rank or level is passed.
	/// </summary>
	public int GetPower(int rank, int level)
	{
 		float strength = GetStat(HeroStat.Strength, rank, level);
		float agility = GetStat(HeroStat.Agility, rank, level);
		float stamina = GetStat(HeroStat.Stamina, rank, level);
		float intelligence = GetStat(HeroStat.Intelligence, rank, level);
        float criticalDamage = GetStat(HeroStat.CriticalDamage, rank, level);
        float criticalChance = GetStat(HeroStat.CriticalChance, rank, level);
        float affinityPower = GetStat(HeroStat.AffinityPower, rank, level);
        float affinityDefense = GetStat(HeroStat.AffinityDefense, rank, level);
        float speed = GetStat(HeroStat.Speed, rank, level);

        int power = CombatUtils.GetPowerFromStatsV2(strength, agility, stamina, intelligence, 
                                                    criticalDamage, criticalChance, affinityPower, affinityDefense, 
                                                    speed);

        return power;
	}
	
	
    public float GetStat(HeroStat stat)
    {
        return GetStat(stat, Rank, Level);
    }

    /// <summary>
    /// Base value for the given rank and level plus the current flat gear bonus. Only the base part
    /// depends on rank and level.
    /// </summary>
    public float GetStat(HeroStat stat, int rank, int level)
    {
        float baseStat = GetBaseStat(stat, rank, level);
        baseStat += GetGearStat(stat);
        return baseStat;
    }

    /// <summary>
    /// Returns 0 when there is no cost data for the level. AddXP and GetXPPercent both treat 0 as a
    /// level with no further cost.
    /// </summary>
    public long GetXPToPassLevel(ProgressionDataManager progressionData, int level)
    {
        HeroLevelCostData.HeroLevel heroLevelData = progressionData.HeroLevelCostData.GetHeroLevelData(level);
        return heroLevelData == null ? 0 : heroLevelData.HeroXPtoLevel;
    }

    public long GetNextLevelXP(ProgressionDataManager progressionData)
    {
        return GetXPToPassLevel(progressionData, _level);
    }


    /// <summary>
    /// Fraction of the current level's cost already earned, including optional bonus XP. For
    /// example, 30 XP against a cost of 150 gives 0.2. A zero cost gives 0, and the result is
    /// clamped to the range 0 to 1.
    /// </summary>
    public float GetXPPercent(ProgressionDataManager progressionData, long bonusXP = 0)
    {
        long currentXP = XP + bonusXP;
        long nextLevelXP = GetNextLevelXP(progressionData);
        float percent = 0;
        if (nextLevelXP != 0)
        {
            percent = (float)currentXP / (float)nextLevelXP;
        }

        return Mathf.Clamp(percent, 0.0f, 1.0f);
    }

    /// <summary>
    /// Returns the XP cost of the maximum reachable level.
    /// </summary>
    public long GetMaxXPForRank(ProgressionDataManager progressionData, Profile profile)
    {
        int rank = GetMaxLevel(progressionData, profile);
        return GetXPToPassLevel(progressionData, rank);
    }

    /// <summary>
    /// The lower of the rank's level cap and the profile's hero level cap. With a rank cap of 40
    /// and a profile cap of 30, the result is 30.
    /// </summary>
    public int GetMaxLevel(ProgressionDataManager progressionData, Profile profile)
    {
        int maxRankLevel = progressionData.HeroStatsData.GetMaxLevelForRank(_protoId, _rank);
        int maxHeroLevel = profile.GetMaxHeroLevel();

        return Mathf.Min(maxRankLevel, maxHeroLevel);
    }

    /// <summary>
    /// Non-positive amounts add nothing, but the level-up check below still runs. Each full level
    /// cost is consumed and the level advances until the XP runs short, the cost is 0, or the
    /// maximum level is reached. For example, level 5 with 80 XP plus 50 gives 130; a cost of 100
    /// leaves 30 XP at level 6, and if level 6 costs 150 the loop stops there.
    /// </summary>
    public void AddXP(ProgressionDataManager progressionData, Profile profile,  long xp)
    {
        if(xp > 0)
        {
            _xp += xp;
        }

        int maxLevel = GetMaxLevel(progressionData, profile);

        HeroLevelCostData.HeroLevel levelData = progressionData.HeroLevelCostData.GetHeroLevelData(_level);

        long xpNextLevel = levelData.HeroXPtoLevel;

        // The current level's cost is read again after each level up, because costs differ per
        // level.
        while (xpNextLevel != 0 && _xp >= xpNextLevel && _level < maxLevel)
        {
            _xp -= xpNextLevel;
            _level++;

            xpNextLevel = progressionData.HeroLevelCostData.GetHeroLevelData(_level).HeroXPtoLevel;
        }

        // Prevent overflow in XP for case where a max level character 
        // has a very powerful item applied.
        if (_level == maxLevel && _xp > xpNextLevel)
            _xp = 0;
    }

    /// <summary>
    /// A matching damage type adds the rounded bonus share. For example, XPValue 100 with
    /// DamageTypeBonus 0.5 gives 150, while a type mismatch gives 100.
    /// </summary>
    public void AddXPFromXPItem(ProgressionDataManager progressionData, Profile profile, XPItemPrototype itemProto)
    {
        long xpGain = itemProto.XPValue;
        if (GetPrototype().damageType == itemProto.DamageType)
        {
            xpGain += Helpers.RoundToInt(itemProto.XPValue * itemProto.DamageTypeBonus);
        }

        AddXP(progressionData, profile, xpGain);
    }
    
    /// <summary>
    /// Fails without changes at max rank. Otherwise the rank goes up by one and XP resets to 0. The
    /// level is raised to the new rank's minimum if it is lower, and is never lowered.
    /// </summary>
    public bool RankUp(GlobalConfigManager globalConfig, ProgressionDataManager progressionData)
    {
        bool success = !IsMaxRank(globalConfig, progressionData);

        if (success)
        {
            _rank++;
            _xp = 0;

            int minLevel = progressionData.HeroStatsData.GetMinLevelForRank(_protoId, _rank);
            if (_level < minLevel)
                _level = minLevel;
        }

        return success;
    }

    /// <summary>
    /// Null or empty ids are ignored. The same id can be added more than once.
    /// </summary>
    public void TrainAbility(string abilityId)
    {
        if (!String.IsNullOrEmpty(abilityId))
            _trainedAbilities.Add(abilityId);
    }

    public void ClearAbilities()
    {
        _trainedAbilities.Clear();
    }

    public int GetPieceOfGearLevel(string gearProtoId)
    {
        int level = 0;
        _gear.TryGetValue(gearProtoId, out level);

        return level;
    }

    public string GetID()
    {
        return _id;
    }

    public string GetName()
    {
        return GetPrototype().name;
    }

    public float GetStamina()
    {
        return GetStat(HeroStat.Stamina, Rank, Level);
    }

    public float GetAttack()
    {
        return GetStat(HeroStat.Strength, Rank, Level);
    }

    public float GetDefense()
    {
        return GetStat(HeroStat.Agility, Rank, Level);
    }

    public float GetAttackMod()
    {
        return GetStat(HeroStat.AtkMod, Rank, Level);
    }

    public float GetDefenseMod()
    {
        return GetStat(HeroStat.DRMod, Rank, Level);
    }

    public float GetHealMod()
    {
        return GetStat(HeroStat.HealMod, Rank, Level);
    }

    public float GetHitChanceMod()
    {
        return GetStat(HeroStat.HitChanceMod, Rank, Level);
    }

    public float GetSpeed()
    {
        return GetStat(HeroStat.Speed, Rank, Level);
    }

    public string GetPortrait()
    {
        return _characterViewEntry.Portrait;
    }

    public BattleManager.CombatantType GetCombatClass()
    {
        return GetPrototype().characterClass;
    }

    public BattleManager.DamageType GetDamageType()
    {
        return GetPrototype().damageType;
    }

    public string GetAllegiance()
    {
        return GetPrototype().allegiance;
    }

    public bool ShouldHideModelOnDestroy()
    {
        return GetPrototype().TurnOffMeshesOnDestroy;
    }

    public string GetDestroyedPrefabName()
    {
        return GetPrototype().DestroyedPrefabName;
    }

    public List<string> GetAttackerDestroyedEffectSet()
    {
        return GetPrototype().AttackerDestroyedEffectSets;
    }

    public List<string> GetDefenderDestroyedEffectSet()
    {
        return GetPrototype().DefenderDestroyedEffectSets;
    }

    public string GetModelPrefabAsset()
    {
        return _characterViewEntry.ModelPrefabAsset;
    }

    public List<string> GetTags()
    {
        return GetPrototype().Tags;
    }

    /// <summary>
    /// Sends "SetupRank" with the rank plus one up the hierarchy. For the defender faction it also
    /// applies material overrides to every link under the model and broadcasts "SetRingEnabled"
    /// false from the model's parent. DontRequireReceiver keeps both messages from raising errors
    /// when nothing handles them.
    /// </summary>
    public void OnModelLoaded(GameObject model, int factionID)
    {
        model.SendMessageUpwards("SetupRank", Rank + 1, SendMessageOptions.DontRequireReceiver);

        if (factionID == BattleManager.DefenderFactionID)
        {
            var linkArray = model.GetComponentsInChildren<MaterialOverrideLink>();
            if (linkArray != null)
            {
                for (int i = 0; i < linkArray.Length; ++i)
                {
                    MaterialOverrideLink link = linkArray[i];
                    link.SetupMaterialOverrides(_assetManager, true);
                }
            }

            model.transform.parent.BroadcastMessage("SetRingEnabled", false, SendMessageOptions.DontRequireReceiver);
        }
    }

    public int GetRank()
    {
        return _rank;
    }

    public bool AllowNoTargetAbilities()
    {
        // Always returns false for a character instance.
        return false;
    }

    public void SetRank(int rank)
    {
    }

    /// <summary>
    /// Looks up the rank-up item of the current rank's stat entry as a shard prototype.
    /// </summary>
    public ShardPrototype GetShardPrototype()
    {
        HeroStatsData.HeroStatsEntry heroStatsEntry = _heroStatsRankData.GetHeroStatsForRank(_rank);
        return _protoDB.GetPrototype<ShardPrototype>(heroStatsEntry.RankUpItem);
    }

    /// <summary>
    /// Uses the current rank and level. With the HP fix on, HP is returned from GetBaseHP.
    /// </summary>
    public float GetBaseStat(HeroStat stat)
    {
        if(stat == HeroStat.HP && enableHPFix)
        {
            return GetBaseHP(_rank, _level);
        }

        return GetBaseStat(stat, _rank, _level);
    }

    /// <summary>
    /// HP is taken from stamina: the table stamina at the given level plus the stamina gear bonus,
    /// times the rank's HpMod. For example, (50 + 10) × 2 gives 120. No NPC stamina multiplier is
    /// applied here.
    /// </summary>
    public float GetBaseHP(int rank, int level)
    {
        HeroStatsData.HeroStatsEntry heroStatsEntry = _heroStatsRankData.GetHeroStatsForRank(rank);
        float baseStat = 0.0f;
        baseStat = heroStatsEntry.GetBaseStat(HeroStat.Stamina, level) + GetGearStat(HeroStat.Stamina);


        return baseStat * heroStatsEntry.HpMod;
    }

    /// <summary>
    /// With the HP fix off, HP is read from the rank table like any other stat and scaled by the
    /// stamina multiplier. Strength, Agility and Intelligence use their own multipliers, and all
    /// other stats are returned as read.
    /// </summary>
    public float GetBaseStat(HeroStat stat, int rank, int level)
    {
        if(stat == HeroStat.HP && enableHPFix)
        {
            return GetBaseHP(rank,level);
        }

        HeroStatsData.HeroStatsEntry heroStatsEntry = _heroStatsRankData.GetHeroStatsForRank(rank);
        float baseStat = 0.0f;
        baseStat = heroStatsEntry.GetBaseStat(stat, level);

        if (stat == HeroStat.Stamina || stat == HeroStat.HP)
            baseStat *= _npcStaminaModMultiplier;
        else if (stat == HeroStat.Strength)
            baseStat *= _npcStrengthModMultiplier;
        else if (stat == HeroStat.Agility)
            baseStat *= _npcAgilityModMultiplier;
        else if (stat == HeroStat.Intelligence)
            baseStat *= _npcIntelligenceModMultiplier;


        return baseStat;
    }

    public float GetGearStat(HeroStat stat)
    {
        float value = 0.0f;
        _gearStatsCache.TryGetValue(stat, out value);
        return value;
    }

    /// <summary>
    /// Truncates toward zero instead of rounding, so 123.9 becomes 123.
    /// </summary>
    public int GetMaxHP(int rank, int level)
    {
        float maxHP = GetStat(HeroStat.HP, rank, level);
        return (int)maxHP;
    }

    /// <summary>
    /// The saved override wins when it is non-empty; otherwise the prototype's AI profile is used.
    /// </summary>
    public string GetAIProfile()
    {
        if (!string.IsNullOrEmpty(_aiProfile))
        {
            return _aiProfile;
        }

        return GetPrototype().AIProfileID;
    }

    /// <summary>
    /// Only Basic, Heavy and Super moves get a prototype, and every other type returns null. A
    /// non-empty override for the move's type replaces the move's own AI ability id.
    /// </summary>
    public AIAbilityPrototype GetAIAbilityPrototypeForMove(MoveModel move)
    {
        AIAbilityPrototype prototype = null;

        var type = move.AbilityType;

        if (type == CombatAbility.AbilityMoveType.Basic 
         || type == CombatAbility.AbilityMoveType.Heavy 
         || type == CombatAbility.AbilityMoveType.Super)
        {
            if (!string.IsNullOrEmpty(_aiAbilityProfileOverrides[(int)type]))
            {
                prototype = _protoDB.GetPrototype<AIAbilityPrototype>(_aiAbilityProfileOverrides[(int)type]);
            }
            else
            {
                prototype = _protoDB.GetPrototype<AIAbilityPrototype>(move.AIAbilityId);
            }
        }

        return prototype;
    }

    /// <summary>
    /// Walks every move, and the last move of the requested type decides the result. An override
    /// for the type takes precedence, and the result is null when no move has that type.
    /// </summary>
    public AIAbilityPrototype GetAIAbilityPrototypeForMoveType(CombatAbility.AbilityMoveType type)
    {
        AIAbilityPrototype prototype = null;

        for (int i = 0; i < moveList.Count; i++)
        {
            var move = moveList[i];
            var moveType = move.AbilityType;

            if (moveType == type)
            {
                if (!string.IsNullOrEmpty(_aiAbilityProfileOverrides[(int)type]))
                {
                    prototype = _protoDB.GetPrototype<AIAbilityPrototype>(_aiAbilityProfileOverrides[(int)type]);
                }
                else
                {
                    prototype = _protoDB.GetPrototype<AIAbilityPrototype>(move.AIAbilityId);
                }
            }
        }

        return prototype;
    }

    /// <summary>
    /// True while the level is below GetMaxLevel. CanLevelUp returns the same answer.
    /// </summary>
    public bool CanGainXP(ProgressionDataManager progressionData, Profile profile)
    {
        int maxLevel = GetMaxLevel(progressionData, profile);
        bool canLevelUp = (Level < maxLevel);
        return canLevelUp;
    }

    public bool CanLevelUp(ProgressionDataManager progressionData, Profile profile)
    {
        bool canLevelUp = CanGainXP(progressionData, profile);
        return canLevelUp;
    }

    /// <summary>
    /// Rank 0 counts as locked, and any rank above it as unlocked.
    /// </summary>
    public bool IsUnlocked()
    {
        return _rank > 0;
    }

    /// <summary>
    /// Returns a new list of the leader moves, which is empty when moveList is null or has no
    /// leader moves.
    /// </summary>
    public List<MoveModel> GetLeaderMoves()
    {
        List<MoveModel> results = new List<MoveModel>();
        if (moveList != null)
        {
            for (int i = 0; i < moveList.Count; i++)
            {
                MoveModel move = moveList[i];
                if (move.IsLeaderMove())
                {
                    results.Add(move);
                }
            }
        }

        return results;
    }
}
