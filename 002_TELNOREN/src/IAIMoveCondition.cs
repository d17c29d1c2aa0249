/*
 * Condition on an AI move, tested for one combatant against the list of current combatants.
 */
using System.Collections.Generic;

public interface IAIMoveCondition
{
	bool Test(CombatantInstance combatant, List<CombatantInstance> currentCombatants);
}
