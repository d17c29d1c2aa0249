/*
 * Attaches a configured modifier, with its own lifecycle instance, to each living affected target
 * that is hit and not immune. Before targeting, the move's modifiers and then the ability's own
 * modifiers are sorted. Applicable tick-lifecycle modifiers add to a tick adjustment, and other
 * applicable ones are merged into the configured modifier's child list. For each target, a hit
 * roll, immunity checks and a self-cast tick rule decide the recorded result and the starting tick
 * count. The class also supplies the choreography text key, subtype and value, all read from the
 * configured modifier.
 */
using System.Collections.Generic;
using System.Text;
using Json;
using static BattleManager;
using static CombatAbility;


/// <summary>
/// Apply modifier on targets. Apply modifier into some lifecycle.
/// </summary>
[CombatAbilityToolFriendlyName("Apply Modifier Ability")]
public class ApplyModifierAbility : CombatAbility
{
    public const string TypeID = "ApplyModifierAbility";

    [CombatAbilityToolComponentField(true)]
    [CombatAbilityToolEditableField("Modifier", "")]
    [Parsable("Modifier")]
    private Modifier _modifier;

    [CombatAbilityToolEditableField("Modifier Lifecycle", "")]
    [CombatAbilityToolComponentField(false)]
    [Parsable("ModifierLifecycle")]
    private Lifecycle _modifierLifecycle;

    public Modifier Modifier
    {
        get { return _modifier; }
    }

    public Lifecycle ModifierLifecycle
    {
        get { return _modifierLifecycle; }
    }
	
	/// <summary>
	/// Clears both references; GetChoreographyText, OnGetSubType, OnGetValue and WillApplyModifier
	/// dereference _modifier without a null check, so they need OnLoad to have run again.
	/// </summary>
	protected override void OnTeardown()
	{
		_modifier = null;
		_modifierLifecycle = null;
	}

    protected override void OnLoad(Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _modifier = ModifierFactory.LoadModifier(json["Modifier"], statusEffectsDetails);
        _modifierLifecycle = LifecycleFactory.Load(json["ModifierLifecycle"]);
    }

    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        List<AbilityHistory> histories = new List<AbilityHistory>();

        // Sum of the tick adjustments from every applicable TickLifecycleModifier in both lists,
        // added later to each new lifecycle instance's currentTicks.
        int tickAdjustment = 0;
        for (int i = 0; i < moveMods.Count; i++)
        {
            Modifier modifier = moveMods[i];
            if (modifier.CanApply(execInfo))
            {
                var timeAdj = modifier as TickLifecycleModifier;
                if (timeAdj != null)
                {
                    tickAdjustment += timeAdj.GetAdjustmentValue(execInfo);
                }
                else
                {
                    // This appends to the loaded Modifier only once per distinct modifier, so
                    // repeated uses of the ability do not add duplicates.
                    if (!this.Modifier.Modifiers.Contains(modifier))
                    {
                        // Merged modifiers remain in the configured modifier's list after this
                        // call, so they travel with it on later executions too.
                        this.Modifier.Modifiers.Add(modifier);
                    }
                }
            }
        }

        // Same sorting for the ability's own modifiers, sharing the same tickAdjustment and the
        // same duplicate check.
        for (int i = 0; i < Modifiers.Count; i++)
        {
            Modifier modifier = Modifiers[i];

            if (modifier.CanApply(execInfo))
            {
                var timeAdj = modifier as TickLifecycleModifier;
                if (timeAdj != null)
                {
                    tickAdjustment += timeAdj.GetAdjustmentValue(execInfo);
                }
                else if (!this.Modifier.Modifiers.Contains(modifier))
                {
                    this.Modifier.Modifiers.Add(modifier);
                }
            }
        }


        var affectedTargets = CombatUtils.GetCombatantList();
        GetAffectedTargets(execInfo, affectedTargets);

        AbilityHistory abilityHistory = new AbilityHistory();

        abilityHistory.choreographyId = ChoreographyId;
        abilityHistory.abilityType = GetType().ToString();
        abilityHistory.ability = this;

        var targetHitInfos = new List<TargetHitInfo>();
        
        for (int i = 0, imax = affectedTargets.Count; i < imax; i++)
        {
            CombatantInstance target = affectedTargets[i];

            if (target.IsDead) continue;

            bool abilityHit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

            ExecutionHistory executionHistory = null;

            if (abilityHit)
            {
                AbilityExecutionResultType result = AbilityExecutionResultType.Hit;

                // Immunity is judged from the configured modifier. A debuff-tagged modifier, or a
                // stun, enrage or ability-block modifier matched by exact type, yields
                // PositiveImmune when the target has the matching immunity.
                if (
					(Modifier.Tag == StatusEffectTagType.Debuff && target.IsImmuneToEffect(ImmunityType.Debuff)) ||
					(Modifier.GetType() == typeof(StunModifier) && target.IsImmuneToEffect(ImmunityType.Stun))||
					(Modifier.GetType() == typeof(EnrageModifier) && target.IsImmuneToEffect(ImmunityType.Enrage)) ||
					(Modifier.GetType() == typeof(AbilityBlockModifier) && target.IsImmuneToEffect(ImmunityType.AbilityBlock))
				)
                {
                    result = AbilityExecutionResultType.PositiveImmune;
                }

                // The buff check runs second, so if it and an earlier check both match,
                // NegativeImmune is the recorded result.
                if (Modifier.Tag == StatusEffectTagType.Buff && target.IsImmuneToEffect(ImmunityType.Buff))
                {
                    result = AbilityExecutionResultType.NegativeImmune;
                }

                if (result == AbilityExecutionResultType.Hit)
                {
                    // Self-cast rule: when the actor targets itself and the lifecycle is a
                    // TickLifecycle whose ExecutionType is not earlier than the current execution
                    // type in enum order, one extra tick is added. For example, a tickAdjustment
                    // of 2 gives currentTicks + 3 on a self-cast and + 2 on another target.
                    TickLifecycle tickLifecycle = ModifierLifecycle as TickLifecycle;
                    int adjustment = 0;
                    if (execInfo.actor.Id == target.Id
                    && tickLifecycle != null
                    && tickLifecycle.ExecutionType >= execInfo.executionType)
                    {
                        adjustment = 1;
                    }

                    // A new lifecycle instance is generated for each target, owned by the
                    // combatant GetLifecycleOwner picks from the lifecycle, actor and target,
                    // while the same Modifier object is passed to every target.
                    CombatantInstance owner = CombatSimHelpers.GetLifecycleOwner(ModifierLifecycle, execInfo.actor, target);
                    LifecycleInstance lifecycleInstance = ModifierLifecycle.GenerateInstance(owner);
                    lifecycleInstance.currentTicks += tickAdjustment + adjustment;
                    target.AddModifier(Modifier, ModifierLifecycle, lifecycleInstance);
                }

                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = result;
                executionHistory.targetId = target.Id;

              // Immune results are still reported as hit infos with their result, and only misses
              // are left out of targetHitInfos.
              targetHitInfos.Add(new TargetHitInfo(target, result));

            }
            else
            {
                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
                executionHistory.targetId = target.Id;
            }

            abilityHistory.executionList.Add(executionHistory);

        }

		CombatUtils.PutCombatantList(affectedTargets);

		execInfo.targetHitList.Push(targetHitInfos);

        if (abilityHistory.executionList.Count > 0)
        {
            histories.Add(abilityHistory);
        }

        return histories;
    }

    /// <summary>
    /// Collects every problem: missing fields first, then the nested modifier and lifecycle errors
    /// under their own headings; an empty string means valid.
    /// </summary>
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();
        if (Modifier == null)
        {
            sb.AppendLine("• Modifier field is not defined.");
        }

        if (ModifierLifecycle == null)
        {
            sb.AppendLine("• Modifier Lifecycle field is not defined.");
        }

        if (Modifier != null)
        {
            string modifResult = Modifier.Validate(true);
            if (!string.IsNullOrEmpty(modifResult))
            {
                sb.AppendLine("Modifier error(s)");
                sb.AppendLine(modifResult);
            }
        }

        if (ModifierLifecycle != null)
        {
            string modifLifecycleResult = ModifierLifecycle.Validate();
            if (!string.IsNullOrEmpty(modifLifecycleResult))
            {
                sb.AppendLine("Modifier Lifecycle error(s)");
                sb.AppendLine(modifLifecycleResult);
            }
        }
        return sb.ToString();
    }

	/// <summary>
	/// Picks a text key by the configured modifier's exact type, so any other type, subclasses
	/// included, returns an empty string.
	/// </summary>
	public override string GetChoreographyText()
	{
		string text = string.Empty;
		System.Type modifierType = _modifier.GetType();

		if (modifierType == typeof(StunModifier))
		{
			text = "tf_stun_modifier_choreography_text";
		}
		else if (modifierType == typeof(EnrageModifier))
		{
			text = "tf_enrage_modifier_choreography_text";
		}
		else if (modifierType == typeof(AbilityBlockModifier))
		{
			text = "tf_silence_modifier_choreography_text";
		}
		else if (modifierType == typeof(InvisibilityModifier))
		{
			text = "tf_invisibility_modifier_choreography_text";
		}
		else if (modifierType == typeof(TauntModifier))
		{
			text = "tf_taunt_modifier_choreography_text";
		}

		return text;
	}

	protected override string OnGetSubType()
	{
		return _modifier.GetSubType();
	}

	protected override float OnGetValue()
	{
		return _modifier.GetValue();
	}

	/// <summary>
	/// True only when the configured modifier reports that it will apply a modifier of the given
	/// type for this execution.
	/// </summary>
	public bool WillApplyModifier(MoveExecutionInfo execInfo, string modifierType)
	{
		if (_modifier.WillApplyModifierOfType(execInfo, modifierType))
		{
			return true;
		}

		return false;
	}
}
