/*
 * Decides, for each of a combatant's move slots, whether the AI should drop that move from
 * consideration, and gathers these decisions into an AIProfileMask. BuildAiProfileMask starts with
 * every slot enabled. It then runs CheckIfMoveTypeShouldBeCanceled for Basic, Heavy, Super, Epic
 * and each special slot, and turns a slot off when the check returns true. The check first rejects
 * moves that are not selectable, have no alive targets or cannot execute. It then applies heal,
 * taunt and invisibility conditions driven by AI tuning data. Condition objects come from static
 * pools, and one pooled combatant list serves as the target buffer for every check.
 */
using static BattleManager;
using System.Collections.Generic;
using static CombatAbility;
using Json;


public class AIMoveCancelFilter
{
	/// <summary>
	/// Factory handed to the pool below, which calls it to create a condition object when it has
	/// none to give out; the taunt and ally-health pools follow the same pattern.
	/// </summary>
	static System.Func<AIMoveConditionAllyCount> MakeAIMoveConditionAllyCount = () =>
	{
		return new AIMoveConditionAllyCount();
	};

	/// <summary>
	/// Static, so one pool per condition type is shared by every call; each user gets an object,
	/// runs Setup and Test, and puts it back before acting on the result.
	/// </summary>
	static GenericPool<AIMoveConditionAllyCount> tempPoolAIMoveConditionAllyCount = new GenericPool<AIMoveConditionAllyCount>(MakeAIMoveConditionAllyCount);

	static System.Func<AIMoveConditionTeamTaunts> MakeAIMoveConditionTeamTaunts = () =>
	{
		return new AIMoveConditionTeamTaunts();
	};

	static GenericPool<AIMoveConditionTeamTaunts> tempPoolAIMoveConditionTeamTaunts = new GenericPool<AIMoveConditionTeamTaunts>(MakeAIMoveConditionTeamTaunts);

	static System.Func<AIMoveConditionAllyHealth> MakeAIMoveConditionAllyHealth = () =>
	{
		return new AIMoveConditionAllyHealth();
	};

	static GenericPool<AIMoveConditionAllyHealth> tempPoolAIMoveConditionAllyHealth = new GenericPool<AIMoveConditionAllyHealth>(MakeAIMoveConditionAllyHealth);

	// NOTE: beware of memory allocations (don't use new; use pre-allocated vars and temp pools instead)
	public static bool CheckIfMoveTypeShouldBeCanceled(CombatantInstance combatant,
		List<CombatantInstance> currentCombatants,
		List<CombatantInstance> potentialTargets,
		List<CombatantInstance> filteredTargets,
		List<MoveHistory> turnHistory,
		AbilityMoveType moveType,
		List<MoveInstance> selectableMoves)
	{
		// Returns true, meaning cancel, as soon as any gate fails, and returns false only after
		// every applicable filter has passed.
		if (!combatant.HasSelectableMoveByType(moveType))
		{
			return true;
		}

		bool isSelectableMove = false;
		// Owning a move of this type is not enough; the type must also appear in the caller's
		// selectableMoves list.
		for (int i = 0; i < selectableMoves.Count; i++)
		{
			if (selectableMoves[i].Type == moveType)
			{
				isSelectableMove = true;
				break;
			}
		}
		
		if(!isSelectableMove)
		{
			return true;
		}

		MoveInstance selectedMove = combatant.GetSelectableMoveByType(moveType);

		if (selectedMove == null)
		{
			LoggingManager.LogWarning("AIMoveCancelFilter is triggering on a move type " + moveType.ToString() + " that does not have a selected move");
			return true;
		}

		// A pooled list receives the targets for the move's target type, and the alive ones go
		// into filteredTargets; the pooled list is returned right away, so only filteredTargets is
		// read below.
		var combatants = CombatUtils.GetCombatantList();
		TargetUtils.GetTargetsByTargetType(combatant, selectedMove.TargetType, potentialTargets, combatants);
		TargetUtils.FilterAliveTargets(selectedMove, combatants, filteredTargets);
		CombatUtils.PutCombatantList(combatants);

		if (filteredTargets.Count == 0)
		{
			LoggingManager.LogWarning("AIMoveCancelFilter is triggering on a move which could not extract valid targets");
			return true;
		}

		CombatAITuningDataManager manager = RalveRen.Instance.GetCombatAITuningDataManager();

		// test if it's usable at all
		MoveExecutionInfo execInfo = new MoveExecutionInfo();

		// Dry run with the first filtered target as the primary target and the combatant in each
		// combatant slot; the same execInfo is reused for the taunt and invisibility
		// WillApplyModifier queries.
		execInfo.Setup(combatant, filteredTargets, filteredTargets[0], turnHistory, combatant, combatant, MoveExecutionType.Selected, false);
		if (!selectedMove.CanExecute(execInfo))
		{
			return true;
		}

		// heal filters

		string healAbilityKey = CombatAbilityType.HealCombatAbility.ToString();
		if (selectedMove.HasAbilityType(healAbilityKey))
		{

			AIMoveConditionAllyHealth opts = tempPoolAIMoveConditionAllyHealth.GetObject();
			opts.Setup(manager.LowestTeammatePercentHealthBelowWhichAiHeals, 
				manager.AverageTeamPercentHealthBelowWhichAiHeals,
				manager.HealFilterProfileID, 100);

			// Per the log below, true means the lowest and average ally health are above the tuned
			// thresholds, so the heal is dropped.
			bool shouldCancelHeal = opts.Test(combatant, currentCombatants);

			tempPoolAIMoveConditionAllyHealth.PutObject(opts);

			if (shouldCancelHeal)
			{
				AIDebug.Log("Ignoring heal action because lowest character's health is > " + manager.LowestTeammatePercentHealthBelowWhichAiHeals + "% " +
					"and average team health > " + manager.AverageTeamPercentHealthBelowWhichAiHeals + "%");
				return true;
			}
		}

		// taunt filters

		string tauntModifierKey = typeof(TauntModifier).Name;
		if (selectedMove.WillApplyModifier(execInfo, tauntModifierKey))
		{
			// filter for an ally that already a taunt
			AIMoveConditionTeamTaunts opts = tempPoolAIMoveConditionTeamTaunts.GetObject();
			opts.Setup(0, 0, manager.TauntFilterProfileID, manager.PercentChanceToCancelTauntWhenAnotherTauntActive);
			// Taunts face two cancel checks in order, and the first one that fires returns.
			bool shouldCancelTaunt = opts.Test(combatant, currentCombatants);
			tempPoolAIMoveConditionTeamTaunts.PutObject(opts);
			if (shouldCancelTaunt)
			{
				AIDebug.Log("Ignoring taunt because we already have a taunt on the team");
				return true;
			}

			// filter for no allies
			AIMoveConditionAllyCount allyCountOpts = tempPoolAIMoveConditionAllyCount.GetObject();
			// This check and the invisibility check below use the ally-count condition with the
			// same fixed bounds and differ only in profile ID and cancel chance from tuning.
			allyCountOpts.Setup(1, 3, manager.TauntFilterProfileID, manager.PercentChanceToCancelTauntWhenAlone);
			bool shouldCancelTauntWhenAlone = allyCountOpts.Test(combatant, currentCombatants);
			tempPoolAIMoveConditionAllyCount.PutObject(allyCountOpts);
			if (shouldCancelTauntWhenAlone)
			{
				AIDebug.Log("Ignoring taunt because we have no allies");
				return true;
			}
		}

		string invisibilityModifierKey = typeof(InvisibilityModifier).Name;
		if (selectedMove.WillApplyModifier(execInfo, invisibilityModifierKey))
		{
			// filter for no allies
			AIMoveConditionAllyCount opts = tempPoolAIMoveConditionAllyCount.GetObject();
			opts.Setup(1, 3, manager.InvisibilityFilterProfileID, manager.PercentChanceToCancelInvisibilityWhenAlone);
			bool shouldCancelInvisiblity = opts.Test(combatant, currentCombatants);
			tempPoolAIMoveConditionAllyCount.PutObject(opts);

			if (shouldCancelInvisiblity)
			{
				AIDebug.Log("Ignoring invisibility because we have no allies");
				return true;
			}
		}

		return false;
	
	}

	public static AIProfileMask BuildAiProfileMask(CombatantInstance combatant,
		List<CombatantInstance> currentCombatants,
		List<CombatantInstance> potentialTargets,
		List<MoveHistory> turnHistory, 
		List<MoveInstance> selectableMoves)
	{
		// The special array is sized from AIProfileData.SpecialActionCount, the same count the
		// loops below use, so the two stay in step.
		AIProfileMask aiProfileMask = new AIProfileMask();

		// Part of the complication with the below logic is needing to reach into memory each time, checking a particular move
		// Ideally, we could run one ux path, and pre-test all the below moves
		// For now, since we have memory load, just going to pre-allocate the combatantlist
		var combatants = CombatUtils.GetCombatantList();

		// Every slot starts enabled, and the checks below only ever turn slots off.
		aiProfileMask.basic = true;
		aiProfileMask.heavy = true;
		aiProfileMask.super = true;
		aiProfileMask.epic = true;
		aiProfileMask.special = new bool[AIProfileData.SpecialActionCount];

		for (int i = 0; i < AIProfileData.SpecialActionCount; i++)
		{
			aiProfileMask.special[i] = true;
		}
	
		if (CheckIfMoveTypeShouldBeCanceled(combatant, currentCombatants, potentialTargets, combatants, turnHistory, AbilityMoveType.Basic, selectableMoves))
		{
			aiProfileMask.basic = false;
		}


		// The shared buffer is cleared between checks, so targets found for one move type do not
		// reach the next check's filteredTargets.Count test.
		combatants.Clear();

		if (CheckIfMoveTypeShouldBeCanceled(combatant, currentCombatants, potentialTargets, combatants, turnHistory, AbilityMoveType.Heavy, selectableMoves))
		{
			aiProfileMask.heavy = false;
		}

		combatants.Clear();

		if (CheckIfMoveTypeShouldBeCanceled(combatant, currentCombatants, potentialTargets, combatants, turnHistory, AbilityMoveType.Super, selectableMoves))
		{
			aiProfileMask.super = false;
		}

		combatants.Clear();

		if (CheckIfMoveTypeShouldBeCanceled(combatant, currentCombatants, potentialTargets, combatants, turnHistory, AbilityMoveType.Epic, selectableMoves))
		{
			aiProfileMask.epic = false;
		}
		for (int i = 0; i < AIProfileData.SpecialActionCount; i++)
		{
			// Special slot i maps to Special1 + i, which relies on the special move types being
			// consecutive values in AbilityMoveType.
			var type = AbilityMoveType.Special1 + i;

			combatants.Clear();

			if (CheckIfMoveTypeShouldBeCanceled(combatant, currentCombatants, potentialTargets, combatants, turnHistory, type, selectableMoves))
			{
				aiProfileMask.special[i] = false;
			}
		}

		// The buffer goes back to the pool only after all checks, so it must not be touched after
		// this line.
		CombatUtils.PutCombatantList(combatants);
	
		return aiProfileMask;

	}
	
	
}
