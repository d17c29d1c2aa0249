/*
 * Compares each team member's damage type with a configured affinity using an Equal or NotEqual
 * operator and counts the matches. Under requirement semantics every member must match; under
 * restriction semantics at least one must. Filter applies the same test to a single character.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAffinityCondition : GameCondition
{
	private BattleManager.DamageType				_affinity;		//value
	private CombatAbility.ConditionalOperationType	_condition;		//operator	

	public CharacterAffinityCondition()
	{
	}
	
	public BattleManager.DamageType Affinity
	{
		get
		{
			return _affinity;
		}
	}
	
	public CombatAbility.ConditionalOperationType Condition
	{
		get
		{
			return _condition;
		}
	}

	protected override void OnLoad(Json.Value json)
	{
		_affinity = Json.Converter.AsEnum<BattleManager.DamageType>(json["Value"]);

		_condition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["Operator"]);
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		int affinityCount = 0;

		for (int i = 0, iEnd = team.Count; i < iEnd; ++i) 
		{
			CharacterInstance character = team[i];

			//Gets the Damage types for character and its upgrades(if any)
			BattleManager.DamageType damageType = character.GetDamageType();
		
			// Only Equal and NotEqual are handled, so any other operator read from "Operator"
			// matches no character and leaves the count at 0.
			if ((_condition == CombatAbility.ConditionalOperationType.Equal && damageType == _affinity) ||
			    (_condition == CombatAbility.ConditionalOperationType.NotEqual && damageType != _affinity))
			{
				affinityCount += 1;
			}
		}
		
		// An empty team gives 0 == 0, so a requirement passes and a restriction fails; with three
		// members and two matches, a requirement fails and a restriction passes.
		bool result = evaluationSemantic == EvaluationSemanticType.Requirement ? affinityCount == team.Count : affinityCount > 0;

		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		BattleManager.DamageType damageType = character.GetDamageType();
		
		// Filter ignores the semantic and gives the same answer for a character under both.
		bool result = (_condition == CombatAbility.ConditionalOperationType.Equal && damageType == _affinity) ||
			(_condition == CombatAbility.ConditionalOperationType.NotEqual && !(damageType == _affinity));

		return result;
	}
}
