using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A move as one combatant holds it in a battle: the loaded MoveModel plus the state that changes
/// while the battle runs (cooldown, lifecycle of an applied move). Moves a combatant owns are
/// chosen by its controller (ExecutionType Selected) or fire by themselves on their execution
/// event; moves applied by others (status effects) fire on their event until their lifecycle ends.
/// Setup must run before any other member.
/// </summary>
public class MoveInstance : IStatusEffect
{
	#region Types

	/// <summary>
	/// Why a move cannot be used now; a move is usable when none of these is set.
	/// </summary>
	public struct MoveStatus
	{
		/// <summary>
		/// The move's requirements fail.
		/// </summary>
		public bool HasRequirements;
		/// <summary>
		/// The combatant carries an ability block and the move is not a basic move.
		/// </summary>
		public bool Blocked;
		public bool OnCooldown;
		/// <summary>
		/// No combatant the move may target.
		/// </summary>
		public bool HasNoTarget;
	}

	#endregion

	#region Fields

	private MoveModel _model;
	private AIAbilityPrototype _aiAbilityProto;
	private int _currentCooldown;
	private Lifecycle _lifecycle;
	private LifecycleInstance _lifecycleInstance;

	#endregion

	#region Properties

	public MoveModel MoveData { get { return _model; } }

	public AIAbilityPrototype AIAbilityProto { get { return _aiAbilityProto; } }

	public string Id { get { return _model.Id; } }

	public string Name { get { return _model.Name; } }

	public string Description { get { return _model.Description; } }

	public string Icon { get { return _model.Icon; } }

	public string ChoreographyId { get { return _model.ChoreographyId; } }

	public CombatAbility.AbilityMoveType Type { get { return _model.AbilityType; } }

	public MoveExecutionType ExecutionType { get { return _model.ExecutionType; } }

	public CombatAbility.StatusEffectTagType StatusEffectTag { get { return _model.StatusEffectTag; } }

	public bool DisplayStatusEffectIcon { get { return _model.DisplayStatusEffectIcon; } }

	public List<CombatAbility> Abilities { get { return _model.Abilities; } }

	public int Cooldown { get { return _model.Cooldown; } }

	/// <summary>
	/// Turns left before the move can be used again; 0 means ready.
	/// </summary>
	public int CurrentCooldown { get { return _currentCooldown; } }

	public Lifecycle Lifecycle { get { return _lifecycle; } }

	public LifecycleInstance LifecycleInstance
	{
		get { return _lifecycleInstance; }
		set { _lifecycleInstance = value; }
	}

	/// <summary>
	/// False once the lifecycle has run out; the holder then removes the move.
	/// </summary>
	public bool IsAlive { get { return _lifecycle.Alive(_lifecycleInstance); } }

	/// <summary>
	/// The move targets as its first ability does; a move without abilities targets nobody.
	/// </summary>
	public CombatAbility.AbilityTargetType TargetType
	{
		get
		{
			List<CombatAbility> abilities = _model.Abilities;
			return abilities.Count > 0 ? abilities[0].TargetType : CombatAbility.AbilityTargetType.None;
		}
	}

	/// <summary>
	/// Type name of the first ability ("DamageCombatAbility", ...), or empty.
	/// </summary>
	public string FirstAbilityType
	{
		get
		{
			List<CombatAbility> abilities = _model.Abilities;
			return abilities.Count > 0 ? abilities[0].Type : string.Empty;
		}
	}

	public bool TargetsAoE
	{
		get
		{
			CombatAbility.AbilityTargetType targetType = TargetType;
			return targetType == CombatAbility.AbilityTargetType.EnemyAOE
				|| targetType == CombatAbility.AbilityTargetType.FriendlyAOE
				|| targetType == CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf;
		}
	}

	/// <summary>
	/// True for moves aimed at the own team, the caster included.
	/// </summary>
	public bool TargetsFriendly
	{
		get
		{
			switch (TargetType)
			{
			case CombatAbility.AbilityTargetType.TargetSelf:
			case CombatAbility.AbilityTargetType.FriendlySingle:
			case CombatAbility.AbilityTargetType.FriendlyRandom:
			case CombatAbility.AbilityTargetType.FriendlyAOE:
			case CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf:
			case CombatAbility.AbilityTargetType.Teammate:
				return true;
			default:
				return false;
			}
		}
	}

	/// <summary>
	/// True when the first ability acts on the dead (revive).
	/// </summary>
	public bool TargetsDead
	{
		get
		{
			List<CombatAbility> abilities = _model.Abilities;
			return abilities.Count > 0 && abilities[0].TargetsDead;
		}
	}

	#endregion

	#region Setup

	/// <summary>
	/// The lifecycle instance starts without an owner; an ability that applies the move to someone
	/// sets it.
	/// </summary>
	public void Setup(MoveModel model, AIAbilityPrototype aiAbility, int initialCooldown)
	{
		_model = model;
		_aiAbilityProto = aiAbility;
		_currentCooldown = Mathf.Max(initialCooldown, 0);
		_lifecycle = model.LifeCycle;
		_lifecycleInstance = _lifecycle.GenerateInstance(null);
	}

	/// <summary>
	/// Drops the references; the shared MoveModel is left as it is, since other instances use it.
	/// </summary>
	public void Teardown()
	{
		_model = null;
		_aiAbilityProto = null;
		_lifecycle = null;
		_lifecycleInstance = null;
	}

	#endregion

	#region Rules

	public bool IsPassive()
	{
		return _model.IsPassive();
	}

	public bool IsLockedByRank(int rank)
	{
		return _model.IsLockedByRank(rank);
	}

	/// <summary>
	/// The move's instigator type must accept who caused the event, and every requirement must
	/// pass.
	/// </summary>
	public bool MeetsRequirements(MoveExecutionInfo execInfo)
	{
		if (!CombatUtils.CheckForValidMoveInstigator(execInfo, _model.InstigatorType))
		{
			return false;
		}

		List<Requirement> requirements = _model.Requirements;
		for (int i = 0; i < requirements.Count; ++i)
		{
			if (!requirements[i].MeetsRequirement(execInfo))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Ready (or the execution ignores cooldowns) and the requirements pass.
	/// </summary>
	public bool CanExecute(MoveExecutionInfo execInfo)
	{
		if (_currentCooldown > 0 && !execInfo.ignoreMoveCooldown)
		{
			return false;
		}

		return MeetsRequirements(execInfo);
	}

	/// <summary>
	/// True if the move's abilities (children included) contain an ability of the given type name.
	/// </summary>
	public bool HasAbilityType(string abilityType)
	{
		return _model.GetAbilityTypes().Contains(abilityType);
	}

	/// <summary>
	/// True if one of the move's apply-modifier abilities would apply a modifier of the given type
	/// name in this execution. Nothing is applied.
	/// </summary>
	public bool WillApplyModifier(MoveExecutionInfo execInfo, string modifierType)
	{
		return WillApplyModifier(_model.Abilities, execInfo, modifierType);
	}

	private static bool WillApplyModifier(List<CombatAbility> abilities, MoveExecutionInfo execInfo, string modifierType)
	{
		for (int i = 0; i < abilities.Count; ++i)
		{
			CombatAbility ability = abilities[i];
			if (!ability.CanExecute(execInfo))
			{
				continue;
			}

			ApplyModifierAbility applyModifier = ability as ApplyModifierAbility;
			if (applyModifier != null && applyModifier.WillApplyModifier(execInfo, modifierType))
			{
				return true;
			}

			if (WillApplyModifier(ability.Abilities, execInfo, modifierType))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Adds the signed number of turns to the running cooldown, as AdjustCooldownAbility's
	/// Addition (+) and Subtraction (-) actions ask; it never drops below 0.
	/// </summary>
	public void AdjustCooldown(int adjustment)
	{
		_currentCooldown = Mathf.Max(_currentCooldown + adjustment, 0);
	}

	/// <summary>
	/// The cooldown the move starts after use for this combatant: the move's cooldown, plus every
	/// MaxCooldownModifier on the move or on the combatant that applies, plus the combatant's
	/// Cooldown stat modifiers. Never below 0.
	/// </summary>
	public int GetAdjustedCooldown(CombatantInstance combatant, List<CombatantInstance> combatants)
	{
		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		execInfo.Setup(combatant, combatants, null, null, combatant, combatant, MoveExecutionType.None, false);

		int result = GetAdjustedCooldown(execInfo);

		CombatUtils.PutMoveExecutionInfo(execInfo);
		return result;
	}

	private int GetAdjustedCooldown(MoveExecutionInfo execInfo)
	{
		float cooldown = _model.Cooldown;

		List<Modifier> moveModifiers = _model.Modifiers;
		for (int i = 0; i < moveModifiers.Count; ++i)
		{
			MaxCooldownModifier modifier = moveModifiers[i] as MaxCooldownModifier;
			if (modifier != null && modifier.CanApply(execInfo))
			{
				cooldown += modifier.Value;
			}
		}

		CombatantInstance combatant = execInfo.actor;
		if (combatant != null)
		{
			List<CharacterModifier> characterModifiers = combatant.ModifierList;
			for (int i = 0; i < characterModifiers.Count; ++i)
			{
				MaxCooldownModifier modifier = characterModifiers[i].Modifier as MaxCooldownModifier;
				if (modifier != null && modifier.CanApply(execInfo))
				{
					cooldown += modifier.Value;
				}
			}

			cooldown += combatant.GetModifierStat(HeroStat.Cooldown, _model.Cooldown);
		}

		return Mathf.Max(Helpers.RoundToInt(cooldown), 0);
	}

	/// <summary>
	/// What stops the combatant from choosing this move now, given everyone in the battle.
	/// </summary>
	public MoveStatus GetMoveStatus(CombatantInstance combatant, List<CombatantInstance> combatants)
	{
		MoveStatus status = new MoveStatus();

		status.OnCooldown = _currentCooldown > 0;
		status.Blocked = combatant.GetAbilityBlocked() && Type != CombatAbility.AbilityMoveType.Basic;

		List<CombatantInstance> targets = CombatUtils.GetCombatantList();
		List<CombatantInstance> livingTargets = CombatUtils.GetCombatantList();
		TargetUtils.GetTargetsByTargetType(combatant, TargetType, combatants, targets);
		TargetUtils.FilterAliveTargets(this, targets, livingTargets);
		status.HasNoTarget = livingTargets.Count == 0;

		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		CombatantInstance priorityTarget = livingTargets.Count > 0 ? livingTargets[0] : combatant;
		execInfo.Setup(combatant, combatants, priorityTarget, null, combatant, combatant, MoveExecutionType.Selected, false);
		status.HasRequirements = !MeetsRequirements(execInfo);
		CombatUtils.PutMoveExecutionInfo(execInfo);

		CombatUtils.PutCombatantList(targets);
		CombatUtils.PutCombatantList(livingTargets);

		return status;
	}

	#endregion

	#region Execution

	/// <summary>
	/// Runs the move if it can execute: each ability whose requirements pass, in order, with the
	/// move's modifiers. Then the move goes on cooldown unless the execution ignores cooldowns.
	/// Returns null when the move could not execute.
	/// </summary>
	public MoveHistory TryExecute(MoveExecutionInfo execInfo)
	{
		if (!CanExecute(execInfo))
		{
			return null;
		}

		MoveHistory history = Execute(execInfo);

		if (!execInfo.ignoreMoveCooldown)
		{
			_currentCooldown = GetAdjustedCooldown(execInfo);
		}

		return history;
	}

	/// <summary>
	/// Called for every move event. The owner's turn start counts its cooldown down; a move whose
	/// execution event this is fires by itself (moves chosen by a controller, ExecutionType
	/// Selected, never do); then the lifecycle advances. Returns the result when the move acted on
	/// someone, otherwise null.
	/// </summary>
	public MoveHistory TickUpdate(MoveExecutionType executionType, MoveExecutionInfo execInfo)
	{
		if (executionType == MoveExecutionType.BeginTurn && execInfo.instigator != null
			&& execInfo.instigator == execInfo.owner && _currentCooldown > 0)
		{
			_currentCooldown--;
		}

		MoveHistory result = null;
		if (ExecutionType == executionType && executionType != MoveExecutionType.Selected
			&& execInfo.priorityTarget != null && CanExecute(execInfo))
		{
			MoveHistory history = Execute(execInfo);
			if (history.abilityHistoryList.Count > 0)
			{
				result = history;
			}

			if (!execInfo.ignoreMoveCooldown)
			{
				_currentCooldown = GetAdjustedCooldown(execInfo);
			}
		}

		_lifecycle.Update(executionType, _lifecycleInstance, execInfo);

		return result;
	}

	private MoveHistory Execute(MoveExecutionInfo execInfo)
	{
		MoveHistory history = new MoveHistory();
		history.actorId = execInfo.actor.Id;
		history.targetId = execInfo.priorityTarget != null ? execInfo.priorityTarget.Id : string.Empty;
		history.moveId = _model.Id;
		history.choreographyId = _model.ChoreographyId;
		history.executionType = execInfo.executionType;
		history.move = _model;

		List<CombatAbility> abilities = _model.Abilities;
		List<Modifier> modifiers = _model.Modifiers;
		for (int i = 0; i < abilities.Count; ++i)
		{
			CombatAbility ability = abilities[i];
			if (ability.CanExecute(execInfo))
			{
				history.abilityHistoryList.AddRange(ability.Execute(modifiers, execInfo));
			}
		}

		return history;
	}

	public int AdjustLifecycleTicks(int adjustment)
	{
		_lifecycleInstance.currentTicks = Mathf.Max(_lifecycleInstance.currentTicks + adjustment, 0);
		return _lifecycleInstance.currentTicks;
	}

	#endregion

	#region IStatusEffect

	public string GetStatusEffectType()
	{
		return FirstAbilityType;
	}

	public string GetStatusEffectSubType()
	{
		List<CombatAbility> abilities = _model.Abilities;
		return abilities.Count > 0 ? abilities[0].GetSubType() : string.Empty;
	}

	public float GetStatusEffectValue()
	{
		List<CombatAbility> abilities = _model.Abilities;
		return abilities.Count > 0 ? abilities[0].GetValue() : 0f;
	}

	public bool ShouldDisplayStatusEffectIcon()
	{
		return _model.DisplayStatusEffectIcon;
	}

	public string GetLifecycleType()
	{
		return _lifecycle.Type;
	}

	public string GetName()
	{
		return _model.Name;
	}

	public string GetDescription()
	{
		return _model.Description;
	}

	public int GetLifecycleTicks()
	{
		return _lifecycleInstance.currentTicks;
	}

	public string GetIcon()
	{
		return _model.Icon;
	}

	public CombatAbility.StatusEffectTagType GetTag()
	{
		return _model.StatusEffectTag;
	}

	public MoveModel.PassiveMoveType PassiveType()
	{
		return _model.PassiveType;
	}

	#endregion
}
