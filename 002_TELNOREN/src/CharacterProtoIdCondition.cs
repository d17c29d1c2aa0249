/*
 * Checks whether a character with a given proto id is on the team. Evaluate stops at the first
 * match; Filter tests the id only under restriction semantics and lets every character through
 * otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterProtoIdCondition : GameCondition
{
	private string _characterProtoId;

	public CharacterProtoIdCondition()
	{
	}
	
	public string CharacterProtoId
	{
		get
		{
			return _characterProtoId;
		}
	}

	protected override void OnLoad(Json.Value json)
	{
		_characterProtoId = json["Value"].AsString;
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////

	public override bool Evaluate(Profile profile, List<CharacterInstance> team, GameCondition.EvaluationSemanticType evaluationSemantic)
	{
		bool result = false;

		// The loop ends once result turns true, so a later member can't overwrite a match; an
		// empty team gives false.
		for (int i = 0, iEnd = team.Count; i < iEnd && result == false; ++i) 
		{
			CharacterInstance character = team[i];

			result = character.ProtoID == _characterProtoId;
		}

		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		if (evaluationSemantic == EvaluationSemanticType.Restriction)
		{
			return character.ProtoID == _characterProtoId;
		}

		return true;
	}
}
