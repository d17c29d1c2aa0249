using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Same scheme as the level condition, but it compares each member's Rank.
/// </summary>
public class CharacterRankCondition : GameCondition
{
	private int _rank;	//value
	private CombatAbility.ConditionalOperationType _condition;	//operator

	public CharacterRankCondition()
	{
	}
	
	public int Rank
	{
		get
		{
			return _rank;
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
		_rank = json["Value"].AsInt;
		_condition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["Operator"]);
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		//loops all the characters in the team to check for the condition
		int characterRankCount = 0;
		for (int i = 0, iEnd = team.Count; i < iEnd; ++i) 
		{
			CharacterInstance character = team[i];
			
			//gets rank for the character
			int characterLevel = character.Rank;
			
			// Argument order is (actual rank, loaded rank, operator). With LessThan and 3, a rank
			// 2 member counts.
			if (Helpers.CheckConditionalValue(characterLevel, _rank, _condition))
			{
				characterRankCount++;
			}
		}
		
		//if evaluation is a requirement and all characters meets the rank condition, return true;
		//if evaluation is a restriction and at least 1 or more characters meets the rank condition, return true;
		bool result = evaluationSemantic == EvaluationSemanticType.Requirement ? characterRankCount == team.Count : characterRankCount > 0;

		// An empty team passes a Requirement and fails a Restriction.
		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		//gets rank for the character
		int characterRank = character.Rank;
		
		// Filter gives the same answer under either semantic.
		return Helpers.CheckConditionalValue(characterRank, _rank, _condition);
	}
}
