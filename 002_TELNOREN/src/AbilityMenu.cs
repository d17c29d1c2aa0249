/*
 * Carries the state of one ability-targeting choice: Target entries that each pair a floater ID
 * and GameObject with the combatant they stand for, plus the acting character, its cooldowns and
 * the chosen ability. When a selection index arrives, OnSelectionMade looks up the Target at that
 * index. If the ability, target and character IDs are all non-empty, it raises the
 * ability-and-enemy event on the event manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class Target
{
    public int floaterID;
    public string targetCombatantID;
    public GameObject floater;

    public Target(int floaterID_, string targetCombatantID_, GameObject floater_)
    {
        floaterID = floaterID_;
        targetCombatantID = targetCombatantID_;
        floater = floater_;
    }
}

public class AbilitySelectionParams
{
    public string characterID;
    /// <summary>
    /// Positions in this list are the selection indexes OnSelectionMade receives, so it must be
    /// filled before a selection comes in.
    /// </summary>
    public List<Target> targetFloaters = new List<Target>();
    public Dictionary<string, int> abilityCooldowns;
    /// <summary>
    /// The constructor does not set this, so it must be assigned before OnSelectionMade; otherwise
    /// a selection only logs an error.
    /// </summary>
    public string abilityProtoID;

    public AbilitySelectionParams(string cid, Dictionary<string, int> cooldowns)
    {
        characterID = cid;
        abilityCooldowns = cooldowns;
    }

    /// <summary>
    /// Each failed check logs the index and raises no event; only the final branch sends
    /// AbilitySelectionData.
    /// </summary>
    public void OnSelectionMade(int index)
    {
        //negative index == cancel
        if (index > -1)
        {
            if (index < targetFloaters.Count)
            {
                string targetCombatantID = null;
                targetCombatantID = targetFloaters[index].targetCombatantID;
                
                if (string.IsNullOrEmpty(abilityProtoID))
                {
                    LoggingManager.LogError("Unknown abilityProtoID: " + index);
                }
                else if (string.IsNullOrEmpty(targetCombatantID))
                {
                    LoggingManager.LogError("Unknown priorityTargetID: " + index);
                }
                else if (string.IsNullOrEmpty(characterID))
                {
                    LoggingManager.LogError("Unknown characterID: " + index);
                }
                else
                {
                    var userInput = new ObjectEvent(BattleManager.DidSelectAbilityAndEnemyEvent, new AbilitySelectionData(characterID, targetCombatantID, abilityProtoID));
                    RalveRen.Instance.GetEventManager().TriggerEvent(userInput);
                }
            }
            else
            {
                LoggingManager.LogError("Unknown target index: " + index);
            }
        }
    }
}
