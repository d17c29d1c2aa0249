/*
 * A move condition that counts taunt modifiers across the caster's faction, caster included. Each
 * matching modifier counts, so one combatant with two taunts adds two. Test returns true when
 * skipped by ShouldIgnore, or when the total falls outside the range from _minimum to _maximum.
 */
using System.Collections.Generic;
using static CombatUtils;

public class AIMoveConditionTeamTaunts : AIMoveConditionBase, IAIMoveCondition
{
    private int _minimum;
    private int _maximum;

    public void Setup(int minimum, int maximum, List<string> profileIDs, int triggerPercent)
    {
        _profileIDs = profileIDs;
        _triggerPercent = triggerPercent;
        _minimum = minimum;
        _maximum = maximum;
    }

    public bool Test(CombatantInstance combatant, List<CombatantInstance> currentCombatants)
    {
        if (ShouldIgnore(combatant))
            return true;

        string tauntTypeName = typeof(TauntModifier).Name;
        int teamTauntCount = 0;
        for (int i = 0; i < currentCombatants.Count; i++)
        {
            if (currentCombatants[i].FactionID == combatant.FactionID)
            {
                for (int j = 0, combatantModifierCount = currentCombatants[i].ModifierList.Count; j < combatantModifierCount; j++)
                {
                    if (currentCombatants[i].ModifierList[j].Modifier.HasModifierTypeInTree(tauntTypeName))
                    {
                        teamTauntCount++;
                    }
                }
            }
        }

        // Example: with a minimum and maximum of 1, a faction with no taunts returns true and a
        // faction with exactly one returns false.
        return teamTauntCount < _minimum || teamTauntCount > _maximum;
    }
}
