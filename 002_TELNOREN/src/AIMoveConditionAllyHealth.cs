/*
 * A move condition on the health of the caster's faction, caster included when present in
 * currentCombatants. HealthPercentage is read as a fraction and scaled by 100 to compare against
 * the integer thresholds. Test returns true when skipped by ShouldIgnore, or when both the lowest
 * and the average health are strictly above their thresholds.
 */
using System.Collections.Generic;

public class AIMoveConditionAllyHealth : AIMoveConditionBase, IAIMoveCondition
{
    private int _lowestTeammateHealth;
    private int _averageTeammateHealth;

    public void Setup(int lowestTeammateHealth, int averageTeammateHealth, List<string> profileIDs, int triggerPercent)
    {
        _profileIDs = profileIDs;
        _triggerPercent = triggerPercent;
        _lowestTeammateHealth = lowestTeammateHealth;
        _averageTeammateHealth = averageTeammateHealth;
    }

    public bool Test(CombatantInstance combatant, List<CombatantInstance> currentCombatants)
    {
        if (ShouldIgnore(combatant))
            return true;

        // Starting the minimum at 1.0 means a faction where everyone is at full health reports a
        // lowest value of 100.
        float lowestTeamHealthPercent = 1.0f;
        float averageTeamHealthPercent = 0.0f;
        int teamMateCount = 0;
        for (int i = 0; i < currentCombatants.Count; i++)
        {
            if (currentCombatants[i].FactionID == combatant.FactionID)
            {
                float teamMateHealthPercent = currentCombatants[i].HealthPercentage;
                averageTeamHealthPercent += teamMateHealthPercent;
                if (teamMateHealthPercent < lowestTeamHealthPercent)
                {
                    lowestTeamHealthPercent = teamMateHealthPercent;
                }
                teamMateCount++;
            }
        }

        // With no same-faction entries this is 0 divided by 0, which gives NaN for floats. Every
        // comparison below then fails, so Test returns false.
        averageTeamHealthPercent /= teamMateCount;

        // Example: healths of 0.8 and 0.4 give a lowest of 40 and an average of 60. Thresholds of
        // 30 and 50 therefore return true.
        return lowestTeamHealthPercent * 100.0f > _lowestTeammateHealth && averageTeamHealthPercent * 100.0f > _averageTeammateHealth;
    }
}
