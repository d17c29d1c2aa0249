/*
 * Abstract base for character controllers: subclasses supply the controller type and
 * TryMakeDecision, and Setup, Teardown and MakeDecision are empty hooks they can override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for implementing character controllers. 
/// </summary>
public abstract class AbstractCharacterController : ICharacterController
{
	public abstract CharacterControllerType Type { get; }

	protected AbstractCharacterController()
	{
	}

	// Setup.
	public virtual void Setup()
	{
	}

	// Teardown.
	public virtual void Teardown()
	{
	}
	
	/// <summary>
	/// Subclasses write their choice into the caller's decision object; the two subclasses shown
	/// here always return true.
	/// </summary>
	public abstract bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision);

	// Initiate decision making.
	public virtual void MakeDecision(CombatantInstance combatant, string abilityID, string priorityTargetID)
	{
	}

}
