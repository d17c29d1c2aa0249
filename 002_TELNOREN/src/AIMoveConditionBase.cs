/*
 * Holds the profile list and trigger percentage that the move conditions share. ShouldIgnore,
 * which subclasses treat as an automatic pass, fires when the roll exceeds the trigger percentage
 * or the caster's AI profile is not listed.
 */
using System.Collections.Generic;
using static CombatUtils;

public abstract class AIMoveConditionBase
{
    protected List<string> _profileIDs;
    protected int _triggerPercent;

    protected AIMoveConditionBase() { }

    protected bool ShouldIgnore(CombatantInstance combatant)
    {
        return CombatUtils.BattleRandomNumberGenerator.Range(0, 100) > _triggerPercent || !_profileIDs.Contains(combatant.GetAIProfileID());
    }
}
