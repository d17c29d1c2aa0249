/*
 * Filters a list of available targets using move execution info.
 */
using System.Collections.Generic;

public interface ITargetModifier
{
	void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo);
}
