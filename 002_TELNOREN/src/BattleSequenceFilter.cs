/*
 * Turns one recorded move into a tree of choreography steps. The root step holds the acting
 * performer and the targets of its first ability, and it gets one child step per hit or critical
 * hit across all abilities. Death and revive hits get a fixed choreography chosen by the target's
 * faction. A hit whose ability has no choreography of its own gets "apply_damage" once per target.
 * If a death or revive target is not in the current layout, the result is null.
 */
using System.Collections.Generic;

public static class BattleSequenceFilter
{
	public static ChoreographySequenceStep FilterMoveHistory(MoveHistory moveHistory, BattleModel battleModel)
	{
		// The main targets come only from the first ability history, with duplicates removed.
		List<string> targets = GetMainTargetsOfMoveHistory(moveHistory);
		TacticalPerformer perf = battleModel.GetPerformerByIdInCurrentLayout(moveHistory.actorId, false);
		bool useCinematicCameras = perf.Config.ViewEntry.UseCinematicCameras;
		// Attacker-faction actors always get cinematic cameras. The same flag is copied onto every
		// child step.
		bool stepsUseCinematicCameras = useCinematicCameras || perf.Config.FactionID == BattleManager.AttackerFactionID;
		ChoreographySequenceStep seq = new ChoreographySequenceStep
		{
			sourcePerformerID = moveHistory.actorId,
			targetPerformerIDs = targets,
			choreographyID = moveHistory.choreographyId,
			useCinematicCameras = stepsUseCinematicCameras,
			children = new List<ChoreographySequenceStep>()
		};
		// Seeding this set with the main targets stops the "apply_damage" fallback from adding a
		// step for them. Every other target gets that fallback at most once per move.
		HashSet<string> playedTargets = new HashSet<string>();
		playedTargets.UnionWith(targets);
		for (int i = 0; i < moveHistory.abilityHistoryList.Count; i++)
		{
			AbilityHistory history = moveHistory.abilityHistoryList[i];
			for (int j = 0; j < history.executionList.Count; j++)
			{
				ExecutionHistory execution = history.executionList[j];
				// Other execution results add no child step.
				if (execution.executionResult == AbilityExecutionResultType.Hit || execution.executionResult == AbilityExecutionResultType.CriticalHit)
				{
					string choreographyID = history.choreographyId;
					string animationEvent = ChoreographySequencer.ChoreographyComplete;
					bool forceSequence = false;
					string sourceOverride = moveHistory.actorId;
					string targetOverride = execution.targetId;
					// For a death, the source and target swap, so the dying performer plays the
					// choreography aimed at the actor. The step waits for the apply-damage event
					// and has forceSequence set.
					if (history.abilityType == "DeathCombatAbility")
					{
						TacticalPerformer targetPerf = battleModel.GetPerformerByIdInCurrentLayout(execution.targetId, true);
						if (targetPerf == null)
						{
							// One missing performer abandons the whole move, so callers get null
							// and not a partial sequence.
							return null;
						}
						animationEvent = ChoreographyNodeApplyDamage.TypeID;
						forceSequence = true;
						sourceOverride = execution.targetId;
						targetOverride = moveHistory.actorId;
						int factionId = targetPerf.Config.FactionID;
						if (factionId == BattleManager.AttackerFactionID)
						{
							choreographyID = "death_attacker";
						}
						else
						{
							choreographyID = "death_defender";
						}
					}
					else if (history.abilityType == "ReviveCombatAbility")
					{
						TacticalPerformer targetPerf2 = battleModel.GetPerformerByIdInCurrentLayout(execution.targetId, true);
						if (targetPerf2 == null)
						{
							return null;
						}
						// Marking the revived target as played stops a later hit on it in this
						// move from adding the "apply_damage" fallback.
						playedTargets.Add(execution.targetId);
						sourceOverride = execution.targetId;
						targetOverride = execution.targetId;
						int factionId2 = targetPerf2.Config.FactionID;
						if (factionId2 == BattleManager.AttackerFactionID)
						{
							choreographyID = "beam_in_attacker";
						}
						else
						{
							choreographyID = "beam_in_defender";
						}
					}
					else if (string.IsNullOrEmpty(choreographyID) && !playedTargets.Contains(targetOverride))
					{
						playedTargets.Add(targetOverride);
						choreographyID = "apply_damage";
					}
					// Hits whose ability has its own choreography add a child every time. Hits
					// left with an empty ID add nothing.
					if (!string.IsNullOrEmpty(choreographyID))
					{
						seq.children.Add(new ChoreographySequenceStep
						{
							sourcePerformerID = sourceOverride,
							targetPerformerIDs = new List<string>(1)
							{
								targetOverride
							},
							choreographyID = choreographyID,
							animationEvent = animationEvent,
							useCinematicCameras = stepsUseCinematicCameras,
							forceSequence = forceSequence
						});
					}
				}
			}
		}
		return seq;
	}

	private static List<string> GetMainTargetsOfMoveHistory(MoveHistory moveHistory)
	{
		HashSet<string> hashSet = new HashSet<string>();
		// The move must have at least one ability history; an empty list throws here.
		AbilityHistory history = moveHistory.abilityHistoryList[0];
		for (int i = 0; i < history.executionList.Count; i++)
		{
			ExecutionHistory execution = history.executionList[i];
			hashSet.Add(execution.targetId);
		}
		return new List<string>(hashSet);
	}
}
