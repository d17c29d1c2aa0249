/*
 * Holds per-hero stat tables keyed by hero proto id, each a list of rank entries whose list index
 * is the rank. ReloadData replaces the contents from a JSON object whose members are proto ids and
 * whose values are arrays of rank rows. HeroStatsRankData.FromJSON builds each list and
 * HeroStatsEntry.FromJson reads each row. Callers look up a rank entry and ask it for a stat at a
 * level, which is a base value plus level times a per-level modifier. Setup must run before
 * ReloadData or any lookup, because it creates the dictionary that Teardown later sets to null.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroStatsData : IStaticData
{
	/// <summary>
	/// One hero's rank table; rank n is the nth element of the source JSON array.
	/// </summary>
	public class HeroStatsRankData
	{
		List<HeroStatsEntry> _heroStatsRankArray = null;

		/// <summary>
		/// Appends rows in array order and ignores the index argument, so list position equals
		/// rank; an empty array gives an empty list.
		/// </summary>
		public static HeroStatsRankData FromJSON (Json.Value jsonRoot)
		{
			HeroStatsRankData rankData = new HeroStatsRankData();
			rankData._heroStatsRankArray = new List<HeroStatsEntry>();

			jsonRoot.ForeachArray((i, v)=> {
				var heroStatsEntry = HeroStatsEntry.FromJson(v);
				rankData._heroStatsRankArray.Add(heroStatsEntry);
			});

			return rankData;
		}

		/// <summary>
		/// If execution gets past the assert with a bad rank, the List indexer throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public HeroStatsEntry GetHeroStatsForRank(int rank)
		{
			DebugUtils.Assert(rank >= 0 && rank < _heroStatsRankArray.Count, "Array Index out of bounds for hero rank. Rank = ", rank);
			return _heroStatsRankArray[rank];
		}

		/// <summary>
		/// Returns the highest valid index, not the count: three rows give 2, and an empty table
		/// gives -1.
		/// </summary>
		public int GetMaxRank()
		{
			return _heroStatsRankArray.Count-1;
		}
	}

	/// <summary>
	/// One rank row: the rank-up requirements, the level band for that rank, and a base/per-level
	/// pair for each stat, all fixed once read from JSON.
	/// </summary>
	public class HeroStatsEntry
	{
		string _rankUpItem = string.Empty;
		int _rankUpItemQty = 0;
		string _rankUpCurrency = string.Empty;
		int _rankUpCost = 0;
		string _resultingChar = string.Empty;
		int _resultingRank = 0;
		int _minLevel = 0;
		int _maxLevel = 0;

		float _strBase = 0;
		float _strMod = 0;
		float _agiBase = 0;
		float _agiMod = 0;
		float _staBase = 0;
		float _staMod = 0;
		float _intBase = 0;
		float _intMod = 0;

		float	_hpMod	= 0f;

		float _atkModBase = 0;
		float _atkModMod = 0;
		float _spcModBase = 0;
		float _spcModMod = 0;
		float _DRModBase = 0;
		float _DRModMod = 0;
		float _resModBase = 0;
		float _resModMod = 0;
		float _hitChanceModBase = 0;
		float _hitChanceModMod = 0;
		float _healModBase = 0;
		float _healModMod = 0;
		float _critChanceBase = 0;
		float _critChanceMod = 0;
		float _critDmgBase = 0;
		float _critDmgMod = 0;
		float _evasionBase = 0;
		float _evasionMod = 0;
		float _speedBase = 0;
		float _speedMod = 0;
		float _shieldBase = 0;
		float _shieldMod = 0;

		float _affinityPwrBase = 0;
		float _affinityPwrMod = 0;
		float _affinityResBase = 0;
		float _affinityResMod = 0;

		public string RankUpItem{ get { return _rankUpItem; } }
		public int RankUpItemQty{ get { return _rankUpItemQty; } }
		public string RankUpCurrency{ get { return _rankUpCurrency; } }
		public int RankUpCost{ get { return _rankUpCost; } }
		public string ResultingChar{ get { return _resultingChar; } }
		public int ResultingRank{ get { return _resultingRank; } }
		public int MinLevel{ get { return _minLevel; } }
		public int MaxLevel{ get { return _maxLevel; } }

		public float StrBase{ get { return _strBase; } set { } }
		public float StrMod{ get { return _strMod; } set { } }
		public float AgiBase{ get { return _agiBase; } set { } }
		public float AgiMod{ get { return _agiMod; } set { } }
		public float StaBase{ get { return _staBase; } set { } }
		public float StaMod{ get { return _staMod; } set { } }
		public float IntBase{ get { return _intBase; } set { } }
		public float IntMod{ get { return _intMod; } set { } }

		public float SpeedBase{ get { return _speedBase; } set { } }
		public float SpeedMod{ get { return _speedMod; } set { } }

		public float HpMod{	get { return _hpMod; } }


		public float AtkModBase{ get { return _atkModBase; } }
		public float AtkModMod{ get { return _atkModMod; } }
		public float SpcModBase{ get { return _spcModBase; } }
		public float SpcModMod{ get { return _spcModMod; } }
		public float DRModBase{ get { return _DRModBase; } }
		public float DRModMod{ get { return _DRModMod; } }
		public float ResModBase{ get { return _resModBase; } }
		public float ResModMod{ get { return _resModMod; } }
		public float HitChanceModBase{ get { return _hitChanceModBase; } }
		public float HitChanceModMod{ get { return _hitChanceModMod; } }
		public float HealModBase{ get { return _healModBase; } }
		public float HealModMod{ get { return _healModMod; } }
		public float CritChanceBase{ get { return _critChanceBase; } }
		public float CritChanceMod{ get { return _critChanceMod; } }
		public float CritDmgBase{ get { return _critDmgBase; } }
		public float CritDmgMod{ get { return _critDmgMod; } }
		public float EvasionBase{ get { return _evasionBase; } }
		public float EvasionMod{ get { return _evasionMod; } }
		public float ShieldBase{ get { return _shieldBase; } }
		public float ShieldMod{ get { return _shieldMod; } }
		public float AffinityPwrBase{ get { return _affinityPwrBase; } }
		public float AffinityPwrMod{ get { return _affinityPwrMod; } }
		public float AffinityResBase{ get { return _affinityResBase; } }
		public float AffinityResMod{ get { return _affinityResMod; } }

		/// <summary>
		/// Reads every field by its exact JSON key, so a key renamed in the data must be renamed
		/// here as well.
		/// </summary>
		public static HeroStatsEntry FromJson (Json.Value v)
		{
			HeroStatsEntry entry = new HeroStatsEntry ()
			{
				_rankUpItem	= v["RankUpItem"].AsString,
				_rankUpItemQty	= v["RankUpItemQty"].AsInt,
				_rankUpCurrency	= v["RankUpCurrency"].AsString,
				_rankUpCost = v["RankUpCost"].AsInt,
				_resultingChar	= v["ResultingChar"].AsString,
				_resultingRank = v["ResultingRank"].AsInt,
				_minLevel = v["MinLevel"].AsInt,
				_maxLevel = v["MaxLevel"].AsInt,
				_strBase = v["StrBase"].AsFloat,
				_strMod = v["StrMod"].AsFloat,
				_agiBase = v["AgiBase"].AsFloat,
				_agiMod = v["AgiMod"].AsFloat,
				_staBase = v["StaBase"].AsFloat,
				_staMod = v["StaMod"].AsFloat,
				_intBase = v["IntBase"].AsFloat,
				_intMod = v["IntMod"].AsFloat,

				_hpMod = v["HpMod"].AsFloat,

				_atkModBase = v["AtkModBase"].AsFloat,
				_atkModMod = v["AtkModMod"].AsFloat,
				_spcModBase = v["SpcModBase"].AsFloat,
				_spcModMod = v["SpcModMod"].AsFloat,
				_DRModBase = v["DRModBase"].AsFloat,
				_DRModMod = v["DRModMod"].AsFloat,
				_resModBase = v["ResModBase"].AsFloat,
				_resModMod = v["ResModMod"].AsFloat,
				_hitChanceModBase = v["HitChanceModBase"].AsFloat,
				_hitChanceModMod = v["HitChanceModMod"].AsFloat,
				_healModBase = v["HealModBase"].AsFloat,
				_healModMod = v["HealModMod"].AsFloat,
				_critChanceBase = v["CritChanceBase"].AsFloat,
				_critChanceMod = v["CritChanceMod"].AsFloat,
				_critDmgBase = v["CritDmgBase"].AsFloat,
				_critDmgMod = v["CritDmgMod"].AsFloat,
				_evasionBase = v["EvasionBase"].AsFloat,
				_evasionMod = v["EvasionMod"].AsFloat,
				_speedBase = v["SpeedBase"].AsFloat,
				_speedMod = v["SpeedMod"].AsFloat,
				_shieldBase = v["ShieldBase"].AsFloat,
				_shieldMod = v["ShieldMod"].AsFloat,
				_affinityPwrBase = v["AffinityPwrBase"].AsFloat,
				_affinityPwrMod = v["AffinityPwrMod"].AsFloat,
				_affinityResBase = v["AffinityResBase"].AsFloat,
				_affinityResMod = v["AffinityResMod"].AsFloat,
			};

			return entry;
		}

		/// <summary>
		/// Most stats are linear in level: Base + level * Mod. For example, StrBase 5 and StrMod
		/// 1.5 at level 10 give 5 + 15 = 20, and level 0 yields the base alone.
		/// </summary>
		public float GetBaseStat (HeroStat stat, int level)
		{
			float result = 0f;

			switch (stat)
			{
				case HeroStat.Strength:
				{
					result = StrBase + (level * StrMod);
					break;
				}

				case HeroStat.Agility:
				{
					result = AgiBase + (level * AgiMod);
					break;
				}

				case HeroStat.Stamina:
				{
					result = StaBase + (level * StaMod);
					break;
				}

				case HeroStat.Intelligence:
				{
					result = IntBase + (level * IntMod);
					break;
				}


				case HeroStat.AtkMod:
				{
					result = AtkModBase + (level * AtkModMod);
					break;
				}
				case HeroStat.SpcMod:
				{
					result = SpcModBase + (level * SpcModMod);
					break;
				}
				case HeroStat.DRMod:
				{
					result = DRModBase + (level * DRModMod);
					break;
				}
				case HeroStat.Resistance:
				{
					result = ResModBase + (level * ResModMod);
					break;
				}
				// HP has no base/per-level pair of its own; it scales the Stamina value for the
				// same level. With StaBase 8, StaMod 0.5 and HpMod 4 at level 10, stamina is 13
				// and HP is 52.
				case HeroStat.HP:
				{
					float stamina = GetBaseStat (HeroStat.Stamina, level);

					result	= HpMod * stamina;
					break;
				}
				case HeroStat.CriticalChance:
				{
					result = CritChanceBase + (level * CritChanceMod);
					break;
				}
				case HeroStat.CriticalDamage:
				{
					result = CritDmgBase + (level * CritDmgMod);
					break;
				}
				case HeroStat.Evasion:
				{
					result = EvasionBase + (level * EvasionMod);
					break;
				}
				case HeroStat.Speed:
				{
					result = SpeedBase + (level * SpeedMod);
					break;
				}
				case HeroStat.AffinityPower:
				{
					result = AffinityPwrBase + (level * AffinityPwrMod);
					break;
				}
				case HeroStat.AffinityDefense:
				{
					result = AffinityResBase + (level * AffinityResMod);
					break;
				}
				case HeroStat.ShieldHP:
				{
					result = ShieldBase + (level * ShieldMod);
					break;
				}
				case HeroStat.HitChanceMod:
				{
					result = HitChanceModBase + (level * HitChanceModMod);
					break;
				}
				case HeroStat.HealMod:
				{
					result = HealModBase + (level * HealModMod);
					break;
				}
				// Any HeroStat value without a case returns 0. The error is logged only while the
				// application is playing, so lookups made in the editor outside play mode are not
				// logged.
				default:
				{
					if(Application.isPlaying)
					{
						LoggingManager.LogError("Invalid lookup stat " + stat);
					}
					break;
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Maps hero proto id to its rank table; null before Setup and after Teardown.
	/// </summary>
	private Dictionary<string, HeroStatsRankData>	_heroStatsEntryDictionary;

	public HeroStatsData()
	{
	}

	public void Setup()
	{
		_heroStatsEntryDictionary = new Dictionary<string, HeroStatsRankData>();
	}

	public void Teardown()
	{
		_heroStatsEntryDictionary = null;
	}

	/// <summary>
	/// Builds a fresh list of the proto ids, so callers can change it without affecting the
	/// dictionary.
	/// </summary>
	public List<string> MemberNames()
	{
		List<string> names = new List<string>();
		foreach(string name in _heroStatsEntryDictionary.Keys)
		{
			names.Add(name);
		}
		return names;
	}

	/// <summary>
	/// Clamps to 0, so a hero with an empty rank array reports 0 rather than -1. An absent proto id
	/// still reaches the dictionary indexer, which throws KeyNotFoundException if the assert lets
	/// execution continue.
	/// </summary>
	public int GetMaxRank(string protoId)
	{
		DebugUtils.Assert(_heroStatsEntryDictionary.ContainsKey(protoId), "No Hero Stats found for ", protoId);

		int maxRank = 0;
		HeroStatsRankData rankData = _heroStatsEntryDictionary[protoId];

		if (rankData != null)
		{
			maxRank = rankData.GetMaxRank();
		}

		return Mathf.Max(maxRank, 0);
	}

	#region Data Manager

	/// <summary>Reloads the data.</summary>
	/// <param name="jsonRoot">Json root.</param>
	public void ReloadData(Json.Value jsonRoot)
	{
		// Clearing first makes each reload a full replacement, so proto ids missing from the new
		// JSON disappear. Member names are copied into a list before the loop, and because
		// assignment goes through the indexer, a repeated name keeps the last value.
		_heroStatsEntryDictionary.Clear();

		List<string> names = new List<string>(jsonRoot.MemberNames);
		foreach (string name in names)
		{
			_heroStatsEntryDictionary[name] = HeroStatsRankData.FromJSON(jsonRoot[name]);
		}
	}

	/// <summary>
	/// Check that does not assert; use it before the getters below when a missing hero is an
	/// expected case.
	/// </summary>
	public bool HasDataForHeroProtoID(string protoId)
	{
		return _heroStatsEntryDictionary.ContainsKey(protoId);
	}

	/// <summary>
	/// The rank must lie in 0 to GetMaxRank(), as GetHeroStatsForRank asserts.
	/// </summary>
	public HeroStatsEntry GetHeroStats(string protoId, int rank)
	{
		DebugUtils.Assert(_heroStatsEntryDictionary.ContainsKey(protoId), "No Hero Stats found for ", protoId);

		HeroStatsEntry entry = null;
		HeroStatsRankData rankData = _heroStatsEntryDictionary[protoId];
		if (rankData != null)
		{
			entry = rankData.GetHeroStatsForRank(rank);
		}
		return entry;
	}

	/// <summary>
	/// Returns the stored table itself, not a copy.
	/// </summary>
	public HeroStatsRankData GetHeroStatsRankData(string protoId)
	{
		DebugUtils.Assert(_heroStatsEntryDictionary.ContainsKey(protoId), "No Hero Stats found for ", protoId);

		return _heroStatsEntryDictionary[protoId];
	}

	/// <summary>
	/// Reads MaxLevel from the rank row, which is the top of that rank's level band.
	/// </summary>
	public int GetMaxLevelForRank(string protoId, int rank)
	{
		DebugUtils.Assert(_heroStatsEntryDictionary.ContainsKey(protoId), "No Hero Stats found for ", protoId);

		HeroStatsEntry entry = null;
		HeroStatsRankData rankData = _heroStatsEntryDictionary[protoId];
		if (rankData != null)
		{
			entry = rankData.GetHeroStatsForRank(rank);
		}
		return entry.MaxLevel;
	}

	/// <summary>
	/// Same lookup as GetMaxLevelForRank, but it returns the bottom of the band.
	/// </summary>
	public int GetMinLevelForRank(string protoId, int rank)
	{
		DebugUtils.Assert(_heroStatsEntryDictionary.ContainsKey(protoId), "No Hero Stats found for ", protoId);
		HeroStatsEntry entry = null;
		HeroStatsRankData rankData = _heroStatsEntryDictionary[protoId];
		if (rankData != null)
		{
			entry = rankData.GetHeroStatsForRank(rank);
		}
		return entry.MinLevel;
	}

	/// <summary>
	/// Collects every hero whose rank-up item at some rank equals the given shard id. The break
	/// adds each proto id at most once. Only ranks 0 through GetMaxRank()-1 are scanned, so the row
	/// at the highest index is never compared and a one-row table never matches.
	/// </summary>
	public List<string> GetCharacterProtoIdsFromShardProtoId(string shardProtoId)
	{
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, HeroStatsRankData> kvPair in _heroStatsEntryDictionary)
		{
			HeroStatsRankData rankData = kvPair.Value;
			int maxRank = rankData.GetMaxRank();
			for (int rank = 0; rank < maxRank; rank++)
			{
				HeroStatsEntry entry = rankData.GetHeroStatsForRank(rank);
				if (entry.RankUpItem == shardProtoId)
				{
					list.Add(kvPair.Key);
					break;
				}
			}
		}
		return list;
	}

	#endregion
}
