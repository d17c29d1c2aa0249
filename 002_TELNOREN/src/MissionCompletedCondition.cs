/*
 * Looks up a mission by proto id in the profile's mission manager and checks its state against a
 * completed flag: Collectable or Finished counts as completed, Active or Locked as not completed.
 * The team is ignored, and Filter passes characters only under requirement semantics.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionCompletedCondition : GameCondition
{
	private string _missionProtoId;
	private bool _completed;

	public MissionCompletedCondition()
	{
	}
	
	public string MissionProtoId
	{
		get
		{
			return _missionProtoId;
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
		_missionProtoId = json["Value"].AsString;
		_completed = json["Operator"].AsBoolean;
	}

	////////////////////////////////////////
	// Interface : 
	////////////////////////////////////////
	public override bool Evaluate(Profile profile, List<CharacterInstance> team, EvaluationSemanticType evaluationSemantic)
	{
		bool result = false;

		MissionInstance missionInstance = profile.MissionManager.GetMissionByProtoID(_missionProtoId);

		// If the profile has no mission with this id, the result is false for either flag value.
		if (missionInstance != null)
		{
			MissionInstance.MissionState state = missionInstance.State;

			if (_completed)
			{
				result = state == MissionInstance.MissionState.Collectable || state == MissionInstance.MissionState.Finished;
			}
			else
			{
				// Locked counts as not completed too, so a false flag does not require the mission
				// to have started.
				result = state == MissionInstance.MissionState.Active || state == MissionInstance.MissionState.Locked;
			}
		}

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
