/*
 * Holds an alliance's contributor entries and a reward list per entry. Init replaces both after
 * clearing the old data, and ClearData or Teardown empties them and drops the references.
 */
using System.Collections.Generic;
using UnityEngine;
using Json;

public class AllianceContributorsInfo
{
    public List<AllianceContributorEntry> Contributors = new List<AllianceContributorEntry>();
    public List<List<Reward>> Rewards = new List<List<Reward>>();

    public AllianceContributorsInfo()
    {
    }

    public void Init(List<AllianceContributorEntry> entries, List<List<Reward>> rewards)
    {
        // The lists are adopted by reference, so a later ClearData also empties the lists the
        // caller passed in.
        ClearData();

        Contributors = entries;
        Rewards = rewards;
    }

    public void ClearData()
    {
        if (Rewards != null)
        {
            for (int i = 0; i < Rewards.Count; ++i)
            {
                Rewards[i].Clear();
            }
            Rewards.Clear();
            Rewards = null;
        }
        if (Contributors != null)
        {
            Contributors.Clear();
            Contributors = null;
        }
    }

    public void Teardown()
    {
        ClearData();
    }
}
