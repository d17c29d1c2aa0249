/*
 * Holds the alliance's current mission, its collective and individual goals, the announced next
 * mission, and the goal indices already claimed. InitCurrent and InitNext fill these two halves
 * independently. Teardown releases the goals and the claimed set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Json;

public class AllianceMissionInfo
{
    public string Name = String.Empty;
    public string Desc = String.Empty;
    public string NextName = String.Empty;
    public string NextDesc = String.Empty;
    public long EndTime = 0;
    public long NextStartTime = 0;
    public string Id = String.Empty;
    public bool HasSeenNewMission = false;
    public AllianceMissionGoalInfo IndividualGoal = null;
    public AllianceMissionGoalInfo CollectiveGoal = null;
    public AllianceMissionGoalInfo NextGoal = null;
    public HashSet<int> ClaimedGoalIndices = new HashSet<int>();

    public AllianceMissionInfo()
    {
    }

    public void InitNext(string nextName, string nextDesc, long nextStartTime)
    {
        NextName = nextName;
        NextDesc = nextDesc;
        NextStartTime = nextStartTime;
        // The next mission is wrapped as a goal of type Next with index -1, zero progress and
        // target, and no rewards, so it carries only the name and description.
        NextGoal = new AllianceMissionGoalInfo
        {
            Name = NextName,
            Desc = NextDesc,
            IsComplete = false,
            GoalType = AllianceMissionGoalType.Next,
            ProgressCount = 0,
            TargetCount = 0,
            Index = -1,
            Rewards = null
        };
    }

    public void InitCurrent(string id, string name, string desc, long endTime, AllianceMissionGoalInfo collective, AllianceMissionGoalInfo individual)
    {
        Id = id;
        Name = name;
        Desc = desc;
        EndTime = endTime;
        CollectiveGoal = collective;
        IndividualGoal = individual;
    }

    public void Teardown()
    {
        // Each goal is torn down before its reference is dropped.
        if (CollectiveGoal != null)
        {
            CollectiveGoal.Teardown();
            CollectiveGoal = null;
        }
        if (IndividualGoal != null)
        {
            IndividualGoal.Teardown();
            IndividualGoal = null;
        }
        if (NextGoal != null)
        {
            NextGoal.Teardown();
            NextGoal = null;
        }
        // ClaimedGoalIndices ends up null, so IsGoalClaimed can only be used before Teardown.
        ClaimedGoalIndices.Clear();
        ClaimedGoalIndices = null;
    }

    public bool IsGoalClaimed(int index)
    {
        return ClaimedGoalIndices.Contains(index);
    }

    public bool HasCurrentMission()
    {
        // True once InitCurrent has stored a non-empty id; a fresh instance starts with
        // String.Empty.
        return this.Id != String.Empty;
    }
}
