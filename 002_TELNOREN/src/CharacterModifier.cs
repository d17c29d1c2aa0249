/*
 * Wraps one Modifier together with a Lifecycle and the LifecycleInstance that holds its per-effect
 * state, and answers the IStatusEffect queries by delegating to them. Setup must run first, since
 * most queries dereference the stored references; Teardown nulls them again. The Lifecycle decides
 * liveness and advancement, while the instance carries the tick count it works on.
 */
using System;
using static CombatAbility;
using Json;
using UnityEngine;
public class CharacterModifier : IStatusEffect
{
    private Modifier _modifier;
    private Lifecycle _lifecycle;
    private LifecycleInstance _lifecycleInstance;

    public Modifier Modifier
    {
        get
        {
            return _modifier;
        }
    }

    public Lifecycle Lifecycle
    {
        get
        {
            return _lifecycle;
        }
    }

    public LifecycleInstance LifecycleInstance
    {
        get
        {
            return _lifecycleInstance;
        }
    }

    public bool IsAlive
    {
        get
        {
            return _lifecycle.Alive(_lifecycleInstance);
        }
    }

    public void Setup(Modifier statModifier, Lifecycle lifecycle, LifecycleInstance lifecycleInstance)
    {
        _modifier = statModifier;
        _lifecycle = lifecycle;
        _lifecycleInstance = lifecycleInstance;
    }

    public void Teardown()
    {
        _modifier = null;
        _lifecycle = null;
        _lifecycleInstance = null;
    }

    /// <summary>
    /// Advancing the effect is left entirely to the Lifecycle, which updates this instance for the
    /// given execution phase.
    /// </summary>
    public void TickUpdate(MoveExecutionType execType, MoveExecutionInfo execInfo)
    {
        Lifecycle.Update(execType, _lifecycleInstance, execInfo);
    }

    public string GetStatusEffectType()
    {
        return Modifier.Type;
    }

    public string GetStatusEffectSubType()
    {
        return Modifier.GetSubType();
    }

    public float GetStatusEffectValue()
    {
        return Modifier.GetValue();
    }

    public bool ShouldDisplayStatusEffectIcon()
    {
        return Modifier.DisplayStatusEffectIcon;
    }

    public string GetLifecycleType()
    {
        return Lifecycle.Type;
    }

    public string GetName()
    {
        return Modifier.Name;
    }

    public string GetDescription()
    {
        return Modifier.Description;
    }

    public int GetLifecycleTicks()
    {
        return _lifecycleInstance.currentTicks;
    }

    /// <summary>
    /// Clamps at zero and returns the stored value. Example: 2 ticks with an adjustment of -5
    /// becomes 0, not -3.
    /// </summary>
    public int AdjustLifecycleTicks(int adjustment)
    {
        _lifecycleInstance.currentTicks = Mathf.Max(_lifecycleInstance.currentTicks + adjustment, 0);
        return _lifecycleInstance.currentTicks;
    }

    public string GetIcon()
    {
        return Modifier.Icon;
    }

    /// <summary>
    /// Effects held by this wrapper are never reported as passive, and PassiveType below always
    /// returns None.
    /// </summary>
    public bool IsPassive()
    {
        return false;
    }

    public StatusEffectTagType GetTag()
    {
        return Modifier.Tag;
    }

    public MoveModel.PassiveMoveType PassiveType()
    {
        return MoveModel.PassiveMoveType.None;
    }
}
