/*
 * Compares whether a battle, named by its proto id, is complete against a configured flag; the
 * team is ignored, and Filter passes characters only under requirement semantics.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleCompletedCondition : GameCondition
{
	private string _battleProtoId;
	private bool _completed;

	public BattleCompletedCondition()
	{
	}
	
	public string BattleProtoId
	{
		get
		{
			return _battleProtoId;
		}
	}
	
	public bool Completed
	{
		get
		{
			return _completed;
		}
	}

	protected override void OnLoad(Json.Value json)
	{
		_battleProtoId	= json["Value"].AsString;
		// Here the "Operator" key holds a boolean: true asks for a completed battle, false for one
		// not completed.
		_completed		= json["Operator"].AsBoolean;
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////
	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		// Comparing with == covers both flags in one expression; with the flag false, a battle
		// that is not complete gives false == false, which passes.
		bool result = profile.MapStateManager.IsBattleComplete( _battleProtoId ) == _completed;

		return result;
	}

	public override bool Filter(CharacterInstance character, EvaluationSemanticType evaluationSemantic)
	{
		if (evaluationSemantic == EvaluationSemanticType.Requirement)
		{
			return true;
		}

		return false;
	}
}
