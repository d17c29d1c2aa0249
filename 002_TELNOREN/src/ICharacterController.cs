/*
 * Controller for combatant decisions, identified by Type, with Setup and Teardown around its use.
 */
using System;
using System.Collections.Generic;

public interface ICharacterController
{
	CharacterControllerType Type
	{
		get;
	}

	void Setup();

	/// <summary>
	/// Returns a bool and writes its choice into the caller's decision through ref.
	/// </summary>
	bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision);

	void MakeDecision(CombatantInstance combatant, string abilityID, string priorityTargetID);

	void Teardown();
}
