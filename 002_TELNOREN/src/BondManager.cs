/*
 * Works out which synergy bonds a team of characters forms and which bond moves those bonds grant.
 * GetBondsForSuperteam checks every pair of team members against the bond entries reachable from
 * their synergies. It tallies how many pairs share each bond and turns the best multi-pair tally
 * into a single team bond. It then keeps at most one highest-priority pair bond for each pair,
 * excluding the team bond's ID. Bond levels are looked up by exact pair count, and a bond is
 * active only when all its characters reach the rank read from the global config in Setup, which
 * must run before any query.
 */
using System;
using System.Collections.Generic;
public class BondManager
{
	/// <summary>
	/// Used in two ways: as a team-wide tally per bond, where Count is the number of matching pairs
	/// counted so far, and as a per-pair record holding just the two characters, whose Count stays
	/// 0.
	/// </summary>
	private class BondCount
	{
		public string BondId;

		public int Count;

		/// <summary>
		/// A set, so a character that appears in several counted pairs is listed once.
		/// </summary>
		public HashSet<CharacterInstance> Characters = new HashSet<CharacterInstance>();
	}

	/// <summary>
	/// Minimum Rank every character in a bond needs for the bond to be marked active.
	/// </summary>
	private int BONDS_MIN_RANK_REQ;

	private ProtoDBManager _protoDb;

	private CharacterAttributeIndex _protoIndex;

	private MoveData _moveData;

	private BondData _bondData;

	/// <summary>
	/// Cache of synergy IDs whose prototype is flagged Unique; it stays null until IsUniqueSynergy
	/// first runs.
	/// </summary>
	private List<string> _uniqueSynergies;

	public BondManager()
	{
	}

	public void Setup(ProtoDBManager protoDb, CharacterAttributeIndex protoIndex, MoveData moveData, BondData bondData, GlobalConfigManager globalConfig)
	{
		_protoDb = protoDb;
		_protoIndex = protoIndex;
		_moveData = moveData;
		_bondData = bondData;
		BONDS_MIN_RANK_REQ = globalConfig.bondsActivationRank;
	}

	/// <summary>
	/// Dropping the unique-synergy cache means it is rebuilt on the first IsUniqueSynergy call
	/// after the next Setup.
	/// </summary>
	public void Teardown()
	{
		_protoDb = null;
		_protoIndex = null;
		_moveData = null;
		_bondData = null;
		if (_uniqueSynergies != null)
		{
			_uniqueSynergies.Clear();
			_uniqueSynergies = null;
		}
	}

	public BondData.BondEntry GetBondById(string bondId)
	{
		return _bondData.GetBondEntry(bondId);
	}

	/// <summary>
	/// Recomputes all bonds for the team and collects the move of every bond, team or pair, whose
	/// character list contains the character, whether or not that bond is active. A character in
	/// both the team bond and a pair bond gets both moves.
	/// </summary>
	public List<MoveInstance> GetBondMovesForCharacterInSuperteam(CharacterInstance character, List<CharacterInstance> team)
	{
		List<MoveInstance> list = new List<MoveInstance>();
		List<Bond> bondsForSuperteam = GetBondsForSuperteam(team);
		for (int i = 0; i < bondsForSuperteam.Count; i++)
		{
			Bond bond = bondsForSuperteam[i];
			if (bond.Characters.Contains(character))
			{
				list.Add(bond.BondInfo.Move);
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the first pair bond, skipping team bonds, whose characters include both a's and b's
	/// ProtoID, or null. Matching is by ProtoID, so a different instance of the same character also
	/// counts.
	/// </summary>
	public Bond GetActiveBond(CharacterInstance a, CharacterInstance b, List<Bond> activeBonds)
	{
		DebugUtils.Assert(a != null && b != null, "Characters cannot be null");
		DebugUtils.Assert(a != b, "Characters cannot be the same");
		DebugUtils.Assert(activeBonds != null, "The list of active bonds cannot be null");
		Bond result = null;
		int bondIndex = 0;
		while (bondIndex < activeBonds.Count && result == null)
		{
			Bond bond = activeBonds[bondIndex];
			if (!bond.IsTeamBond)
			{
				bool hasA = false;
				bool hasB = false;
				// The scan stops as soon as both characters have been seen.
				for (int i = 0; i < bond.Characters.Count && (!hasA || !hasB); i++)
				{
					CharacterInstance characterInstance = bond.Characters[i];
					if (characterInstance.ProtoID == a.ProtoID)
					{
						hasA = true;
					}
					if (characterInstance.ProtoID == b.ProtoID)
					{
						hasB = true;
					}
				}
				if (hasA && hasB)
				{
					result = bond;
				}
			}
			bondIndex++;
		}
		return result;
	}

	/// <summary>
	/// Returns an empty list for teams of fewer than two. The team bond, if there is one, comes
	/// first, followed by the pair bonds.
	/// </summary>
	public List<Bond> GetBondsForSuperteam(List<CharacterInstance> team)
	{
		List<Bond> bonds = new List<Bond>();
		if (team.Count < 2)
		{
			return bonds;
		}
		Dictionary<string, List<BondCount>> characterBonds = new Dictionary<string, List<BondCount>>();
		Dictionary<string, BondCount> bondCounts = new Dictionary<string, BondCount>();
		// Visits each unordered pair once; for three members the pairs are (0,1), (0,2) and (1,2).
		for (int i = 0; i < team.Count - 1; i++)
		{
			CharacterInstance characterInstance = team[i];
			for (int j = i + 1; j < team.Count; j++)
			{
				CharacterInstance characterInstance2 = team[j];
				List<string> pairBondIds = FindActiveBonds(characterInstance, characterInstance2);
				if (pairBondIds.Count <= 0)
				{
					continue;
				}
				List<BondCount> pairBondCounts = new List<BondCount>();
				// The key is the two indices written one after the other, so indices 0 and 2 give
				// "02".
				string key = i.ToString() + j;
				characterBonds[key] = pairBondCounts;
				for (int k = 0; k < pairBondIds.Count; k++)
				{
					string bondId = pairBondIds[k];
					BondCount tally;
					if (!bondCounts.TryGetValue(bondId, out tally))
					{
						tally = new BondCount();
						tally.BondId = bondId;
						bondCounts[bondId] = tally;
					}
					// A tally grows by one per matching pair until it reaches the largest
					// BondCount among the bond's levels. Example: a bond with levels for counts 1,
					// 2 and 3, matched by all three pairs of a three-member team, ends at Count 3
					// with all three characters. A fourth matching pair would neither be counted
					// nor add its characters.
					int maxCountForBond = GetMaxCountForBond(bondId);
					if (tally.Count < maxCountForBond)
					{
						tally.Count++;
						tally.Characters.Add(characterInstance);
						tally.Characters.Add(characterInstance2);
					}
					// Each pair gets its own record of the bond whether or not the tally was
					// capped, so the pair can still fall back to a pair bond.
					BondCount bondCount = new BondCount();
					bondCount.BondId = bondId;
					bondCount.Characters.Add(characterInstance);
					bondCount.Characters.Add(characterInstance2);
					pairBondCounts.Add(bondCount);
				}
			}
		}
		Bond teamBond = FindTeamBond(bondCounts);
		if (teamBond != null)
		{
			bonds.Add(teamBond);
		}
		// Removes the team bond's ID from every pair's list and trims each list to one bond, so a
		// pair never also gets the team bond as a pair bond.
		FilterUniqueBonds(teamBond, bondCounts, characterBonds);
		List<string> pairKeys = new List<string>(characterBonds.Keys);
		for (int l = 0; l < pairKeys.Count; l++)
		{
			string pairKey = pairKeys[l];
			List<BondCount> pairBondCounts = characterBonds[pairKey];
			if (pairBondCounts.Count <= 0)
			{
				continue;
			}
			// After filtering, each non-empty list holds exactly one entry, the pair's
			// highest-priority bond.
			BondCount pairBondCount = pairBondCounts[0];
			string bondId = pairBondCount.BondId;
			Bond bond = new Bond();
			// Pair bonds always use the level whose BondCount is 1; bonds without such a level
			// were already dropped in FilterUniqueBonds.
			bond.BondInfo = GenerateBondInfo(bondId, 1);
			bond.Characters = new List<CharacterInstance>(pairBondCount.Characters);
			bond.IsTeamBond = false;
			// Inactive bonds are still returned; only the flag differs.
			bond.IsActive = bond.Characters.TrueForAll((CharacterInstance c) => c.Rank >= BONDS_MIN_RANK_REQ);
			bonds.Add(bond);
		}
		return bonds;
	}

	/// <summary>
	/// Candidates are the union of the bonds linked to either character's synergies, with
	/// duplicates collapsed by the set. Each candidate is then tested against the pair.
	/// </summary>
	private List<string> FindActiveBonds(CharacterInstance a, CharacterInstance b)
	{
		HashSet<string> hashSet = new HashSet<string>();
		FindCandidateBonds(a, hashSet);
		FindCandidateBonds(b, hashSet);
		List<string> list = new List<string>();
		foreach (string item in hashSet)
		{
			if (CheckBond(item, a, b))
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// Only the first two SynergyList items are read. The bond matches when one character has the
	/// first synergy and the other has the second, in either order. Example: with [S1, S2], a
	/// holding S2 and b holding S1 matches. When FilterUniques is set, any unique synergy the two
	/// share rules the pair out.
	/// </summary>
	private bool CheckBond(string bondId, CharacterInstance a, CharacterInstance b)
	{
		BondData.BondEntry bondEntry = _bondData.GetBondEntry(bondId);
		string firstSynergy = bondEntry.SynergyList[0];
		string secondSynergy = bondEntry.SynergyList[1];
		List<string> synergies = a.GetPrototype().Synergies;
		List<string> synergies2 = b.GetPrototype().Synergies;
		bool matches = synergies.Contains(firstSynergy) && synergies2.Contains(secondSynergy) || synergies.Contains(secondSynergy) && synergies2.Contains(firstSynergy);
		if (bondEntry.FilterUniques)
		{
			HashSet<string> uniqueSynergies = GetUniqueSynergies(a);
			HashSet<string> uniqueSynergies2 = GetUniqueSynergies(b);
			if (uniqueSynergies.Overlaps(uniqueSynergies2))
			{
				matches = false;
			}
		}
		return matches;
	}

	private void FindCandidateBonds(CharacterInstance c, HashSet<string> result)
	{
		List<string> synergies = c.GetPrototype().Synergies;
		List<string> bondsForSynergies = _bondData.GetBondsForSynergies(synergies);
		for (int i = 0; i < bondsForSynergies.Count; i++)
		{
			result.Add(bondsForSynergies[i]);
		}
	}

	/// <summary>
	/// Only tallies with more than one pair and a level for that exact count qualify. The highest
	/// count wins. On equal counts, the later tally replaces the current best when its level
	/// priority is equal or higher. Example: X=3 with priority 1 and Y=3 with priority 2 give Y in
	/// either order, while X=2 and Y=3 give Y regardless of priority. Returns null when nothing
	/// qualifies.
	/// </summary>
	private Bond FindTeamBond(Dictionary<string, BondCount> activeBonds)
	{
		Bond result = null;
		BondCount bestBondCount = null;
		foreach (KeyValuePair<string, BondCount> activeBond in activeBonds)
		{
			string key = activeBond.Key;
			BondCount value = activeBond.Value;
			BondData.BondLevel bondLevel = GetBondLevel(key, value.Count);
			if (value.Count <= 1 || bondLevel == null)
			{
				continue;
			}
			if (bestBondCount == null || value.Count >= bestBondCount.Count)
			{
				if (bestBondCount == null || value.Count > bestBondCount.Count)
				{
					bestBondCount = value;
					continue;
				}
				BondData.BondLevel bestBondLevel = GetBondLevel(bestBondCount.BondId, bestBondCount.Count);
				if (bondLevel.Priority >= bestBondLevel.Priority)
				{
					bestBondCount = value;
				}
			}
		}
		if (bestBondCount != null)
		{
			result = new Bond();
			result.BondInfo = GenerateBondInfo(bestBondCount.BondId, bestBondCount.Count);
			result.Characters = new List<CharacterInstance>(bestBondCount.Characters);
			result.IsTeamBond = true;
			result.IsActive = result.Characters.TrueForAll((CharacterInstance c) => c.Rank >= BONDS_MIN_RANK_REQ);
		}
		return result;
	}

	/// <summary>
	/// Each pair's list loses the team bond's ID and any bond without a count-1 level. The rest are
	/// sorted by ascending priority and all but the last are removed, which leaves the highest
	/// priority. A list can end up empty, and that pair then yields no bond.
	/// </summary>
	private void FilterUniqueBonds(Bond teamBond, Dictionary<string, BondCount> bondsCount, Dictionary<string, List<BondCount>> characterBonds)
	{
		Dictionary<string, BondData.BondLevel> bondsLevelInfo = new Dictionary<string, BondData.BondLevel>();
		List<string> bondIds = new List<string>(bondsCount.Keys);
		for (int i = 0; i < bondIds.Count; i++)
		{
			string bondId = bondIds[i];
			// The level at count 1 for each bond, or null when the bond has no single-pair level;
			// it is used for both the filter and the sort.
			bondsLevelInfo[bondId] = GetBondLevel(bondId, 1);
		}
		List<string> pairKeys = new List<string>(characterBonds.Keys);
		for (int j = 0; j < pairKeys.Count; j++)
		{
			string key = pairKeys[j];
			List<BondCount> pairBondCounts = characterBonds[key];
			if (teamBond != null)
			{
				pairBondCounts.RemoveAll((BondCount b) => b.BondId == teamBond.BondInfo.BondId);
			}
			pairBondCounts.RemoveAll((BondCount b) => bondsLevelInfo[b.BondId] == null);
			pairBondCounts.Sort((BondCount a, BondCount b) => bondsLevelInfo[a.BondId].Priority.CompareTo(bondsLevelInfo[b.BondId].Priority));
			while (pairBondCounts.Count > 1)
			{
				pairBondCounts.RemoveAt(0);
			}
		}
	}

	private HashSet<string> GetUniqueSynergies(CharacterInstance character)
	{
		HashSet<string> hashSet = new HashSet<string>();
		List<string> synergies = character.GetPrototype().Synergies;
		for (int i = 0; i < synergies.Count; i++)
		{
			string text = synergies[i];
			if (IsUniqueSynergy(text))
			{
				hashSet.Add(text);
			}
		}
		return hashSet;
	}

	/// <summary>
	/// Returns the first level whose BondCount equals count exactly, or null; there is no fallback
	/// to a lower count.
	/// </summary>
	private BondData.BondLevel GetBondLevel(string bondId, int count)
	{
		BondData.BondEntry bondEntry = _bondData.GetBondEntry(bondId);
		int num = -1;
		for (int i = 0; i < bondEntry.LevelList.Count && num == -1; i++)
		{
			BondData.BondLevel bondLevel = bondEntry.LevelList[i];
			if (bondLevel.BondCount == count)
			{
				num = i;
			}
		}
		return (num == -1) ? null : bondEntry.LevelList[num];
	}

	/// <summary>
	/// Largest BondCount among the levels, never below 1. Example: levels for 1, 2 and 3 give 3,
	/// and an empty level list gives 1.
	/// </summary>
	private int GetMaxCountForBond(string bondId)
	{
		BondData.BondEntry bondEntry = _bondData.GetBondEntry(bondId);
		int num = 1;
		for (int i = 0; i < bondEntry.LevelList.Count; i++)
		{
			BondData.BondLevel bondLevel = bondEntry.LevelList[i];
			if (bondLevel.BondCount >= num)
			{
				num = bondLevel.BondCount;
			}
		}
		return num;
	}

	/// <summary>
	/// Callers pass only counts for which a level exists; the move is loaded from that level's
	/// MoveID.
	/// </summary>
	private BondInfo GenerateBondInfo(string bondId, int count)
	{
		BondData.BondLevel bondLevel = GetBondLevel(bondId, count);
		MoveInstance move = _moveData.LoadMove(bondLevel.MoveID);
		BondInfo result = new BondInfo();
		result.BondId = bondId;
		result.Move = move;
		return result;
	}

	/// <summary>
	/// On the first call this builds the cache from every synergy in the attribute index and
	/// removes those whose prototype isn't Unique. The loop runs backwards so that RemoveAt doesn't
	/// shift items not yet visited.
	/// </summary>
	private bool IsUniqueSynergy(string synergyId)
	{
		if (_uniqueSynergies == null)
		{
			_uniqueSynergies = new List<string>(_protoIndex.GetAllSynergies());
			for (int num = _uniqueSynergies.Count - 1; num >= 0; num--)
			{
				string id = _uniqueSynergies[num];
				SynergyPrototype prototype = _protoDb.GetPrototype<SynergyPrototype>(id);
				if (!prototype.Unique)
				{
					_uniqueSynergies.RemoveAt(num);
				}
			}
		}
		return _uniqueSynergies.Contains(synergyId);
	}
}
