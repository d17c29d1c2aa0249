/*
 * Compares the team's size with a configured count using the loaded operator, whichever characters
 * the team holds; Filter passes characters only under requirement semantics.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharactersInTeamCondition : GameCondition
{
	private int _charactersInTeam;	//value
	private CombatAbility.ConditionalOperationType _condition;	//operator

	public CharactersInTeamCondition()
	{
	}
	
	public int CharactersInTeam
	{
		get
		{
			return _charactersInTeam;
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
		_charactersInTeam = json["Value"].AsInt;
		_condition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["Operator"]);
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		int characterInTeam = team.Count;
		// The team size goes first and the configured count second, the order the level condition
		// uses for a character's level.
		bool result = Helpers.CheckConditionalValue(characterInTeam, _charactersInTeam, _condition);
		
		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		// With no per-character test, Filter's answer depends only on the semantic.
		if (evaluationSemantic == EvaluationSemanticType.Requirement)
		{
			return true;
		}
		
		return false;
	}
}
