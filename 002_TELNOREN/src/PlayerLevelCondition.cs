/*
 * Compares the profile's player level with a configured level using the loaded operator, ignoring
 * the team; Filter passes characters only under requirement semantics.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerLevelCondition : GameCondition
{
	private int _level;		//value
	private CombatAbility.ConditionalOperationType _condition;	//operator

	public PlayerLevelCondition()
	{
	}
	
	public int Level
	{
		get
		{
			return _level;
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
		_level = json["Value"].AsInt;
		_condition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["Operator"]);
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		// The player's level goes first and the configured level second, the same order the
		// character level condition uses.
		return Helpers.CheckConditionalValue(profile.ProfileData.Level, _level, _condition);
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		// Filter never looks at the character, so its answer depends only on the semantic.
		if (evaluationSemantic == EvaluationSemanticType.Requirement)
		{
			return true;
		}
		
		return false;
	}
}
