using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Compares each member's level with the loaded value through the loaded operator.
/// </summary>
public class CharacterLevelCondition : GameCondition
{
	private int _level;		//value
	private CombatAbility.ConditionalOperationType _condition;	//operator

	public CharacterLevelCondition()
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
	// Interface 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		//loops all the characters in the team to check for the condition
		int characterLevelCount = 0;
		for (int i = 0, iEnd = team.Count; i < iEnd; ++i) 
		{
			CharacterInstance character = team[i];
			
			//gets level for the character
			int characterLevel = character.Level;
			
			// Argument order is (actual, loaded value, operator), so with GreaterThan and 10, a
			// level 12 member counts and a level 8 one does not.
			if (Helpers.CheckConditionalValue(characterLevel, _level, _condition))
			{
				characterLevelCount++;
			}
		}
		
		//if evaluation is a requirement and all characters meets the level condition, return true;
		//if evaluation is a restriction and at least 1 or more characters meets the level condition, return true;
		bool result = evaluationSemantic == EvaluationSemanticType.Requirement ? characterLevelCount == team.Count : characterLevelCount > 0;

		// An empty team satisfies a Requirement and fails a Restriction, because the count is zero
		// in both cases.
		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		//gets level for the character
		int characterLevel = character.Level;
		
		// Filter ignores the semantic and gives the same answer under Requirement and Restriction.
		return Helpers.CheckConditionalValue(characterLevel, _level, _condition);
	}
}
