using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Checks each member's tag list for one tag. Only Equal (has the tag) and NotEqual (lacks it) are
/// handled; any other operator matches nobody.
/// </summary>
public class CharacterTagCondition : GameCondition
{
	private string _tag;	//value
	private CombatAbility.ConditionalOperationType _condition;		//operator

	public CharacterTagCondition()
	{
	}
	
	public string Tag
	{
		get
		{
			return _tag;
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
		_tag = json["Value"].AsString;

		_condition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["Operator"]);
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		//loops all the characters in the team to check for the condition
		int characterTagCount = 0;
		for (int i = 0, iEnd = team.Count; i < iEnd; ++i) 
		{
			CharacterInstance character = team[i];
			
			// The tag lookup is a case-sensitive string compare through List.Contains, so the tag
			// spelling in the data must match exactly.
			List<string> characterTags = character.GetTags();
			
			if ((_condition == CombatAbility.ConditionalOperationType.Equal && characterTags.Contains(_tag)) ||
			    (_condition == CombatAbility.ConditionalOperationType.NotEqual && !characterTags.Contains(_tag)))
			{
				characterTagCount++;
			}
		}
		
		//if evaluation is a requirement and all characters meets the tag condition, return true;
		//if evaluation is a restriction and at least 1 or more characters meets the tag condition, return true;
		bool result = evaluationSemantic == EvaluationSemanticType.Requirement ? characterTagCount == team.Count : characterTagCount > 0;

		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		List<string> characterTags = character.GetTags();
		
		// Must match the test in Evaluate so that filtering and evaluating agree.
		bool result = (_condition == CombatAbility.ConditionalOperationType.Equal && characterTags.Contains(_tag)) ||
			(_condition == CombatAbility.ConditionalOperationType.NotEqual && !characterTags.Contains(_tag));

		return result;
	}
}
