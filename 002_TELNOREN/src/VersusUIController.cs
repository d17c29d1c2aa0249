/*
 * Holds the app reference and helps the versus hubs. It scores how well a superteam's damage types
 * match the enemies, and it counts and deduplicates enemies for display. It also forwards battle
 * requirement, restriction and attacker-effect queries to the profile's OutpostManager. Setup must
 * run before any method that uses the app; the affinity and counting methods work from their
 * arguments alone. The per-character checks read battle special conditions from the progression
 * data or classify the status effects affecting a hero.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class VersusUIController
{
	private RalveRen _app;

	/// <summary>
	/// Event name strings exposed as static fields; this class does not use them itself.
	/// </summary>
	public static string UpdateSuperteamCharacterEvent = "UpdateSuperteamCharacterEvent";

	public static string UpdateCurrentSuperteamIndexEvent = "UpdateCurrentSuperteamIndexEvent";

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void Teardown()
	{
	}

	public int GetMaxAffinity(BattlePreviewInstance preview)
	{
		// Each encounter contributes one point per superteam slot, which is the most
		// GetAffinityMatch can add for it when each of CharactersPerSuperteam members scores +1.
		return preview.Encounters.Count * SuperteamManager.CharactersPerSuperteam;
	}

	public int GetAffinityMatch(List<CharacterInstance> superTeam, BattlePreviewInstance preview)
	{
		List<CharacterInstance> enemies = new List<CharacterInstance>();
		int total = 0;
		// Scores each encounter on its own and sums the results; enemy IDs the preview cannot
		// resolve are skipped, so those slots end up Unset in the per-encounter scoring.
		for (int i = 0; i < preview.Encounters.Count; i++)
		{
			enemies.Clear();
			for (int j = 0; j < preview.Encounters[i].Length; j++)
			{
				CharacterInstance enemyById = preview.GetEnemyById(preview.Encounters[i][j]);
				if (enemyById != null)
				{
					enemies.Add(enemyById);
				}
			}
			total += GetAffinityMatch(superTeam, enemies);
		}
		return total;
	}

	public int GetAffinityMatch(List<CharacterInstance> superTeam, List<CharacterInstance> enemies)
	{
		List<BattleManager.DamageType> enemyTypes = new List<BattleManager.DamageType>();
		int total = 0;
		// Builds exactly CharactersPerSuperteam slots, padding with Unset when the encounter has
		// fewer enemies; enemies past that count are ignored.
		for (int i = 0; i < SuperteamManager.CharactersPerSuperteam; i++)
		{
			if (i < enemies.Count)
			{
				CharacterInstance characterInstance = enemies[i];
				enemyTypes.Add(characterInstance.GetDamageType());
			}
			else
			{
				enemyTypes.Add(BattleManager.DamageType.Unset);
			}
		}
		// Members are scored in team order, and each one uses up an enemy slot, so earlier members
		// get first pick of favourable matchups.
		for (int j = 0; j < superTeam.Count; j++)
		{
			total += GetPoint(ref enemyTypes, superTeam[j].GetDamageType());
		}
		return total;
	}

	/// <summary>
	/// Counts duplicates: three enemies of the same type give 3.
	/// </summary>
	public int GetAffinityCount(List<CharacterInstance> enemies, BattleManager.DamageType dmgType)
	{
		int count = 0;
		for (int i = 0; i < enemies.Count; i++)
		{
			if (dmgType == enemies[i].GetDamageType())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Keeps each proto ID once, in first-seen order, and drops every enemy that shares
	/// bossProtoId. For example, protos [x, boss, x, y] give [x, y].
	/// </summary>
	public List<string> GetDifferentNonBossEnemiesList(List<CharacterInstance> enemies, string bossProtoId)
	{
		List<string> protoIds = new List<string>();
		for (int i = 0; i < enemies.Count; i++)
		{
			if (!protoIds.Contains(enemies[i].ProtoID) && !enemies[i].ProtoID.Equals(bossProtoId))
			{
				protoIds.Add(enemies[i].ProtoID);
			}
		}
		return protoIds;
	}

	/// <summary>
	/// Scores one attacker type against the remaining enemy slots and removes the slot it uses, so
	/// no enemy is counted twice. Preference order: the type it beats (+1), the same type (0), an
	/// Unset slot (0), the type that beats it (-1). An empty list or any other attacker type gives
	/// 0. The cycle is A over C, B over A, C over B. Example: slots [B, Unset, Unset] and team [A,
	/// C]: A finds no C or A and takes Unset for 0, then C takes B for +1, for a total of 1.
	/// </summary>
	private int GetPoint(ref List<BattleManager.DamageType> list, BattleManager.DamageType index)
	{
		if (index == BattleManager.DamageType.DamageTypeA)
		{
			if (list.Contains(BattleManager.DamageType.DamageTypeC))
			{
				list.Remove(BattleManager.DamageType.DamageTypeC);
				return 1;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeA))
			{
				list.Remove(BattleManager.DamageType.DamageTypeA);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.Unset))
			{
				list.Remove(BattleManager.DamageType.Unset);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeB))
			{
				list.Remove(BattleManager.DamageType.DamageTypeB);
				return -1;
			}
			return 0;
		}
		if (index == BattleManager.DamageType.DamageTypeB)
		{
			if (list.Contains(BattleManager.DamageType.DamageTypeA))
			{
				list.Remove(BattleManager.DamageType.DamageTypeA);
				return 1;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeB))
			{
				list.Remove(BattleManager.DamageType.DamageTypeB);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.Unset))
			{
				list.Remove(BattleManager.DamageType.Unset);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeC))
			{
				list.Remove(BattleManager.DamageType.DamageTypeC);
				return -1;
			}
			return 0;
		}
		if (index == BattleManager.DamageType.DamageTypeC)
		{
			if (list.Contains(BattleManager.DamageType.DamageTypeB))
			{
				list.Remove(BattleManager.DamageType.DamageTypeB);
				return 1;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeC))
			{
				list.Remove(BattleManager.DamageType.DamageTypeC);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.Unset))
			{
				list.Remove(BattleManager.DamageType.Unset);
				return 0;
			}
			if (list.Contains(BattleManager.DamageType.DamageTypeA))
			{
				list.Remove(BattleManager.DamageType.DamageTypeA);
				return -1;
			}
			return 0;
		}
		return 0;
	}

	public List<GameCondition> GetBattleRequirements(string battleId)
	{
		return _app.GetProfile().OutpostManager.GetBattleRequirements(battleId);
	}

	public List<GameCondition> GetBattleRestrictions(string battleId)
	{
		return _app.GetProfile().OutpostManager.GetBattleRestrictions(battleId);
	}

	/// <summary>
	/// Ignores attacker effects, unlike VersusPveHub.hasConditions.
	/// </summary>
	public bool hasConditions(string battleId)
	{
		return hasRequirements(battleId) || hasRestrictions(battleId);
	}

	public bool hasRequirements(string battleId)
	{
		List<GameCondition> battleRequirements = GetBattleRequirements(battleId);
		return battleRequirements != null && battleRequirements.Count > 0;
	}

	public bool hasRestrictions(string battleId)
	{
		List<GameCondition> battleRestrictions = GetBattleRestrictions(battleId);
		return battleRestrictions != null && battleRestrictions.Count > 0;
	}

	public List<IStatusEffect> GetAttackerEffects(string battleId)
	{
		return _app.GetProfile().OutpostManager.GetBattleAttackerEffects(battleId);
	}

	/// <summary>
	/// True when the OutpostManager allows the battle to start with that superteam; the unmet lists
	/// are discarded.
	/// </summary>
	public bool isFillingRequirementsAndRestrictions(string battleId, int superteamIndex)
	{
		OutpostManager outpostManager = _app.GetProfile().OutpostManager;
		List<GameCondition> unmetRequirements;
		List<GameCondition> unmetRestrictions;
		return outpostManager.CanStartBattle(battleId, superteamIndex, out unmetRequirements, out unmetRestrictions);
	}

	public string GetTextRequirementMissing(string battleId, int superteamIndex)
	{
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		List<GameCondition> unmetRequirements;
		List<GameCondition> unmetRestrictions;
		// Returns empty when the battle can start. Otherwise it lists each unmet requirement
		// description and then each unmet restriction, each followed by a newline, including the
		// last.
		if (_app.GetProfile().OutpostManager.CanStartBattle(battleId, superteamIndex, out unmetRequirements, out unmetRestrictions))
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < unmetRequirements.Count; i++)
		{
			GameCondition requirement = unmetRequirements[i];
			stringBuilder.Append(localizationManager.T(requirement.Description));
			stringBuilder.Append("\n");
		}
		for (int j = 0; j < unmetRestrictions.Count; j++)
		{
			GameCondition restriction = unmetRestrictions[j];
			stringBuilder.Append(localizationManager.T(restriction.Description));
			stringBuilder.Append("\n");
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// True only when the character has leader moves and the moves unlocked at its rank give
	/// non-empty description text; a null character gives false.
	/// </summary>
	public bool hasLeaderMove(CharacterInstance character)
	{
		if (character != null)
		{
			List<MoveModel> leaderMoves = character.GetLeaderMoves();
			if (leaderMoves.Count > 0)
			{
				string leaderMoveText = getLeaderMoveText(character);
				if (string.IsNullOrEmpty(leaderMoveText))
				{
					return false;
				}
				return true;
			}
			return false;
		}
		return false;
	}

	public string getLeaderMoveText(CharacterInstance character)
	{
		List<MoveModel> leaderMoves = character.GetLeaderMoves();
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < leaderMoves.Count; i++)
		{
			MoveModel moveModel = leaderMoves[i];
			// Moves locked at the current rank are skipped, and descriptions are joined with no
			// separator.
			if (!moveModel.IsLockedByRank(character.Rank))
			{
				HeroSkillTreeController skillTreeController = RalveRen.Instance.GetSkillTreeController();
				stringBuilder.Append(skillTreeController.GetSkillDescription(RalveRen.Instance.GetLocalizationManager(), character, moveModel));
			}
		}
		return stringBuilder.ToString();
	}

	public bool CharacterMeetsRequirements(CharacterInstance character, string battleProtoId)
	{
		BattleSpecialConditionsData battleSpecialConditionsData = _app.GetProgressionDataManager().BattleSpecialConditionsData;
		BattleSpecialConditionsData.BattleSpecialConditions battleSpecialConditions = battleSpecialConditionsData.GetBattleSpecialConditions(battleProtoId);
		// A battle with no special conditions accepts every character. An empty restriction list
		// is passed so that only the requirements are tested.
		if (battleSpecialConditions != null)
		{
			List<GameCondition> requirements = battleSpecialConditions.Requirements;
			List<GameCondition> restrictions = new List<GameCondition>();
			return _app.GetProfile().OutpostManager.CharacterMeetsCriteria(character, requirements, restrictions);
		}
		return true;
	}

	public bool CharacterMeetsRestrictions(CharacterInstance character, string battleProtoId)
	{
		BattleSpecialConditionsData battleSpecialConditionsData = _app.GetProgressionDataManager().BattleSpecialConditionsData;
		BattleSpecialConditionsData.BattleSpecialConditions battleSpecialConditions = battleSpecialConditionsData.GetBattleSpecialConditions(battleProtoId);
		if (battleSpecialConditions != null)
		{
			// Empty requirements, so only the restrictions are tested.
			List<GameCondition> requirements = new List<GameCondition>();
			List<GameCondition> restrictions = battleSpecialConditions.Restrictions;
			return _app.GetProfile().OutpostManager.CharacterMeetsCriteria(character, requirements, restrictions);
		}
		return true;
	}

	public bool CharacterMeetsCriteria(CharacterInstance character, string battleProtoId)
	{
		BattleSpecialConditionsData battleSpecialConditionsData = _app.GetProgressionDataManager().BattleSpecialConditionsData;
		BattleSpecialConditionsData.BattleSpecialConditions battleSpecialConditions = battleSpecialConditionsData.GetBattleSpecialConditions(battleProtoId);
		if (battleSpecialConditions != null)
		{
			List<GameCondition> requirements = battleSpecialConditions.Requirements;
			List<GameCondition> restrictions = battleSpecialConditions.Restrictions;
			return _app.GetProfile().OutpostManager.CharacterMeetsCriteria(character, requirements, restrictions);
		}
		return true;
	}

	public bool HasOnlyBuff(CharacterInstance character, string battleProtoID)
	{
		// HasOnlyBuff, HasOnlyDeBuff and HasNeutralBuff classify the same modifier list. Tags
		// other than Buff and Debuff are ignored, and exactly one of the three is true for a given
		// list. For example, one buff and one debuff make this false and HasNeutralBuff true.
		List<IStatusEffect> modifiersAffectingCharacter = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(character, battleProtoID);
		bool hasBuff = false;
		bool hasDebuff = false;
		for (int i = 0; i < modifiersAffectingCharacter.Count; i++)
		{
			if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Buff)
			{
				hasBuff = true;
			}
			else if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
			{
				hasDebuff = true;
			}
		}
		return hasBuff && !hasDebuff;
	}

	public bool HasOnlyDeBuff(CharacterInstance character, string battleProtoID)
	{
		List<IStatusEffect> modifiersAffectingCharacter = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(character, battleProtoID);
		bool hasBuff = false;
		bool hasDebuff = false;
		for (int i = 0; i < modifiersAffectingCharacter.Count; i++)
		{
			if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Buff)
			{
				hasBuff = true;
			}
			else if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
			{
				hasDebuff = true;
			}
		}
		return hasDebuff && !hasBuff;
	}

	public bool HasNeutralBuff(CharacterInstance character, string battleProtoID)
	{
		List<IStatusEffect> modifiersAffectingCharacter = _app.GetProfile().OutpostManager.GetModifiersAffectingCharacter(character, battleProtoID);
		bool hasBuff = false;
		bool hasDebuff = false;
		for (int i = 0; i < modifiersAffectingCharacter.Count; i++)
		{
			if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Buff)
			{
				hasBuff = true;
			}
			else if (modifiersAffectingCharacter[i].GetTag() == CombatAbility.StatusEffectTagType.Debuff)
			{
				hasDebuff = true;
			}
		}
		// Neutral covers both having no tagged modifiers and having a mix of buffs and debuffs.
		return (!hasDebuff && !hasBuff) || (hasDebuff && hasBuff);
	}

	public List<string> GetAllowedCharactersIDForBattle(string battleProtoID)
	{
		// Filters the ownable character proto IDs down to those the OutpostManager allows in this
		// battle.
		return _app.GetProfile().OutpostManager.GetAllowedCharactersIDForBattle(battleProtoID, _app.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs());
	}
}
