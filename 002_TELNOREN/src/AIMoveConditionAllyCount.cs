/*
 * A move condition that counts the caster's faction members in currentCombatants, excluding the
 * caster. Setup has to be called before Test, because ShouldIgnore reads the profile list. Test
 * returns true when the condition is skipped by chance or by profile, or when the count falls
 * outside the range from _minimum to _maximum.
 */
using System.Collections.Generic;

public class AIMoveConditionAllyCount : AIMoveConditionBase, IAIMoveCondition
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

        int combatantCount = 0;
        for (int i = 0; i < currentCombatants.Count; i++)
        {
            if (currentCombatants[i].FactionID == combatant.FactionID && currentCombatants[i].Id != combatant.Id)
            {
                combatantCount++;
            }
        }

        // Example: with a minimum of 1 and a maximum of 3, zero allies returns true and two allies
        // returns false.
        return combatantCount < _minimum || combatantCount > _maximum;
    }
}
