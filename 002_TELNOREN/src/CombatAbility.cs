using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Base for every ability in a move: load from configuration, gate on requirements, roll execution
/// and hit chance, run its own effect, then run child abilities in list order.
/// </summary>
public abstract class CombatAbility
{
    /// <summary>
    /// Bounds used to clamp the rolled execution chance, so both chances read as percentages from 0
    /// to 100.
    /// </summary>
    public static readonly int MaxHitChance = 100;
    public static readonly int MinHitChance = 0;

    public enum AbilityMoveType
    {
        Other = -1,
        Basic = 0,
        Heavy = 1,
        Super = 2,
        Epic = 3,
        Special1 = 4,
        Special2 = 5,
        Special3 = 6,
        Special4 = 7,
        Special5 = 8,
        Special6 = 9,
        Special7 = 10,
        Special8 = 11,
        /// <summary>
        /// Count marks the end of the per-move slots, so Other and All sit outside the range a
        /// per-slot array would cover.
        /// </summary>
        Count = 12, // If this is increased the MoveInstance.experience[] array will need extended!
        All = 13
    }
    public enum AbilityTargetType
    {
        None = 0,
        TargetSelf,
        EnemySingle,        // The actual enemy being targeted.
        EnemyAttacker,      // The character targeting this character.
        EnemyRandom,        // A random, living enemy.
        EnemyAOE,
        FriendlySingle,     // The actual friendly being targeted i.e. Revive.
        FriendlyRandom,     // A random, living friendly.
        FriendlyAOE,
        FriendlyAOEExcludeSelf,
        Teammate,           // The first living teammate found first to the left of the actor, and then to the right.  Used to redirect damage from one player to another.
        Caster,
        CasterTarget,       // Target of the original move.
        /// <summary>
        /// Only meaningful for a child ability, which reads the target its parent just hit rather
        /// than the move's own target list.
        /// </summary>
        ParentAbilityHit,   // Target of parent ability (executed) execution. Use this for example for a heal ability executed on certain target conditions by parent ability, the target for the child heal ability.
        Any
    }
    public enum CombatAbilityType
    {
        None,
        DamageCombatAbility,
        HealCombatAbility,
        ReviveCombatAbility,
        DeathCombatAbility,
        RecallCombatAbility,
        BuffCombatAbility,
        DebuffCombatAbility,
        DamageOverTimeCombatAbility,
        DisableCombatAbility,
        HealOverTimeCombatAbility,
        TauntCombatAbility,
        DamageReactCombatAbility,
        HealReactCombatAbility,
        BuffReactCombatAbility,
        DebuffReactCombatAbility,
        DeathReactCombatAbility,
        ReviveReactCombatAbility,
        DamageSelfReactCombatAbility,
        HealSelfReactCombatAbility,
        BuffSelfReactCombatAbility,
        DebuffSelfReactCombatAbility,
        DeathSelfReactCombatAbility,
        ReviveSelfReactCombatAbility,
        DamageImmunityCombatAbility,
        HealImmunityCombatAbility,
        BuffImmunityCombatAbility,
        DebuffImmunityCombatAbility,
        DeathImmunityCombatAbility,
        DisableImmunityCombatAbility,
        TauntImmunityCombatAbility,
        DamageOverTimePurgeCombatAbility,
        HealOverTimePurgeCombatAbility,
        DisablePurgeCombatAbility,
        TauntPurgeCombatAbility,
        BuffPurgeCombatAbility,
        DebuffPurgeCombatAbility
    };
    public enum StatusEffectTagOptions
    {
        Buff,
        Debuff,
        None,
        BuffDebuff,
        All
    }
    public enum StatusEffectTagType
    {
        Buff,
        Debuff,
        None
    }
    public enum StatScoringType
    {
        None,
        Flat,
        Percent
    }
    public enum TargetStatusType
    {
        Alive,
        Dead,
        Both
    }
    public enum ConditionalOperationType
    {
        None,
        Equal,
        Higher,
        Lower,
        HigherOrEqual,
        LowerOrEqual,
        NotEqual
    }
    public enum ModifierKindOptions
    {
        Modifier,
        Move,
        All
    }

    [Json.Parsable("Type"), CombatAbilityToolTypeField(typeof(CombatAbility), true, true), CombatAbilityToolEditableField("Type", "")]
    protected string type;
    [Json.Parsable("Abilities")]
    protected List<CombatAbility> _abilities;
    [Json.Parsable("Modifiers")]
    protected List<Modifier> _modifiers;
    [Json.Parsable("Requirements")]
    protected List<Requirement> _requirements;
    [Json.Parsable("ChoreographyId"), CombatAbilityToolEditableField("Choreography Id", ""), CombatAbilityToolUnityAssetField(typeof(ScriptableObject), new string[] { "Assets/Prefabs/CombatChoreography" })]
    protected string choreographyId;
    [Json.Parsable("TargetType"), CombatAbilityToolEditableField("Target Type", "")]
    protected AbilityTargetType targetType;
    /// <summary>
    /// Defaults to 100 so an ability built in code without loaded data still lands on every roll.
    /// </summary>
    [Json.Parsable("HitChance"), CombatAbilityToolEditableField("Hit Chance", "")]
    protected float hitChance = 100;
    /// <summary>
    /// Holds the hit chance after modifiers for the current execution; UpdateHitChance resets it
    /// from hitChance each time.
    /// </summary>
    public float effectiveHitChance;
    [Json.Parsable("AlwaysHit"), CombatAbilityToolEditableField("Always Hit", "")]
    protected bool alwaysHit;
    /// <summary>
    /// Defaults to 100 so an ability with no configured value always executes unless modifiers
    /// lower it.
    /// </summary>
    [Json.Parsable("ExecutionChance"), CombatAbilityToolEditableField("Execution Chance", "")]
    protected float executionChance = 100;

    public List<CombatAbility> Abilities 
    {
        get
        {
            return _abilities;
        }
        set
        {
            _abilities = value;
        }
    }

    public List<Modifier> Modifiers 
    {
        get
        {
            return _modifiers;
        }
        set
        {
            _modifiers = value;
        }
    }

    public List<Requirement> Requirements 
    {
        get
        {
            return _requirements;
        }
        set
        {
            _requirements = value;
        }
    }

    public string Type 
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }

    public string ChoreographyId 
    {
        get
        {
            return choreographyId;
        }
        set
        {
            choreographyId = value;
        }
    }

    public AbilityTargetType TargetType 
    {
        get
        {
            return targetType;
        }
        set
        {
            targetType = value;
        }
    }

    public float HitChance 
    {
        get
        {
            return hitChance;
        }
        set
        {
            hitChance = value;
        }
    }

    public float EffectiveHitChance 
    {
        get
        {
            return effectiveHitChance;
        }
        set
        {
            effectiveHitChance = value;
        }
    }

    public bool AlwaysHit 
    {
        get
        {
            return alwaysHit;
        }
        set
        {
            alwaysHit = value;
        }
    }

    public float ExecutionChance 
    {
        get
        {
            return executionChance;
        }
        set
        {
            executionChance = value;
        }
    }

    /// <summary>
    /// Overrideable to indicate whether the given ability targets dead characters. By default all abilities target only living characters.
    /// </summary>
    public virtual bool TargetsDead { get { return false; } }

    /// <summary>
    /// Initializes the Combat Ability.
    /// </summary>
    public void Setup()
    {
        // Fresh lists are created here because Load clears them and would throw on null if Setup
        // had not run first.
        _abilities = new List<CombatAbility>();
        _modifiers = new List<Modifier>();
        _requirements = new List<Requirement>();
        // The type name comes from the runtime class, so a subclass reports its own name until
        // Load overwrites it.
        type = GetType().Name;
        effectiveHitChance = HitChance; //This has to be done before the modifiers are used.

        OnSetup();
    }
    protected virtual void OnSetup() { }

    /// <summary>
    /// Teardowns the Combat Ability.
    /// </summary>
    public void Teardown()
    {
        // Subclass teardown runs before the lists are nulled so it can still reach child abilities
        // and modifiers.
        OnTeardown();
        _abilities = null;
        _modifiers = null;
        _requirements = null;
    }

    protected virtual void OnTeardown() { }


    /// <summary>
    /// Helper method to make all the vast of the CombatAbility accessable through the tool.
    /// </summary>
    /// <returns>The subtype of the ability.</returns>
    public string GetSubType()
    {
        return OnGetSubType();
    }


    /// <summary>
    /// Virtual method to get the subtype of the ability.
    /// </summary>
    /// <returns>The subtype of the ability.</returns>
    protected virtual string OnGetSubType()
    {
        return string.Empty;
    }

    /// <summary>
    /// Helper method to make all the vast of the CombatAbility accessable through the tool.
    /// </summary>
    /// <returns>The value of the ability.</returns>
    public float GetValue()
    {
        return OnGetValue();
    }

    /// <summary>
    /// Virtual method to get the value of the ability, if it has one.
    /// </summary>
    /// <returns>The value of the ability.</returns>
    protected virtual float OnGetValue()
    {
        return 0;
    }

    /// <summary>
    /// Virtual method to retrieve information relevant to the ability's text choreography.
    /// e.g in DamageCombatAbility, the value held is the amount of damage dealt. This will be shown in the text choreography A DIG damage text.
    /// </summary>
    /// <returns>The value of the ability.</returns>
    public virtual string GetChoreographyText()
    {
        return string.Empty;
    }

    /// <summary>
    /// Virtual method in case an ability needs to override the color used for the text choreography
    /// e.g. Own Death will always display "Stunned" with a color.
    /// </summary>
    /// <returns>The value of the ability.</returns>
    public virtual string GetChoreographyTextColorConfigName()
    {
        return "Stunned";
    }

    /// <summary>
    /// Gets all the ability types of private, child abilities.
    /// </summary>
    public List<string> GetAbilityTypes()
    {
        // Returns this ability's type first, then each child's types depth first, so duplicates
        // appear once per occurrence.
        List<string> abilityTypes = new List<string>();
        abilityTypes.Add(type);
        for (int i = 0; i < Abilities.Count; i++)
        {
            CombatAbility ability = Abilities[i];
            abilityTypes.AddRange(ability.GetAbilityTypes());
        }

        return abilityTypes;
    }

    /// <summary>
    /// Loads the CombatAbility.
    /// </summary>
    /// <param name="json">The properties to load the CombatAbility.</param>
    public void Load(Json.Value json, StatusEffectDetailsData statusEffectData)
    {
        // Plain fields are read straight from JSON here, so a missing key falls back to whatever
        // the JSON library returns for it.
        targetType = Json.Converter.AsEnum<AbilityTargetType>(json["TargetType"]);
        hitChance = json["HitChance"].AsFloat;
        alwaysHit = json["AlwaysHit"].AsBoolean;
        executionChance = json["ExecutionChance"].AsFloat;
        type = json["Type"].AsString;
        choreographyId = json["ChoreographyId"].AsString;

        //clear any previously loaded data
        _abilities.Clear();
        _modifiers.Clear();
        _requirements.Clear();

        // Child abilities load recursively through the factory and keep the order they have in the
        // array, which is the order Execute runs them.
        json["Abilities"].ForeachArray((int i, Json.Value v) =>
        {
            var ability = AbilityFactory.LoadAbility(v, statusEffectData);
            _abilities.Add(ability);
        });

        json["Modifiers"].ForeachArray((int i, Json.Value v) =>
        {
            // Modifiers are loaded with a null second argument, so they get no status effect
            // details from this ability.
            var modifier = ModifierFactory.LoadModifier(v, null);
            _modifiers.Add(modifier);
        });

        json["Requirements"].ForeachArray((int i, Json.Value v) =>
        {
            var requirement = RequirementFactory.LoadRequirement(v);
            _requirements.Add(requirement);
        });

        // The subclass load runs last so it can rely on the base fields and child lists already
        // being filled.
        OnLoad(json, statusEffectData);
    }

    /// <summary>
    /// Tests if the minimum criteria for the move is met so it can be executed.
    /// </summary>
    /// <returns>A boolean that is true if the min criteria is met.</returns>
    public bool CanExecute(MoveExecutionInfo execInfo)
    {
        var canExecute = true;
        // Every requirement must pass; an empty list means the ability can always execute.
        for (int i = 0; i < Requirements.Count; i++)
        {
            var requirement = Requirements[i];
            if (!requirement.MeetsRequirement(execInfo))
            {
                canExecute = false;
                break;
            }
        }
        return canExecute;
    }

    /// <summary>
    /// Percent modifiers scale from the base execution chance, not the running total, so they add
    /// up rather than compound. With a base of 80, two +10% modifiers give 80 + 8 + 8 = 96.
    /// </summary>
    protected float CalculateExecutionChance(List<Modifier> mods, MoveExecutionInfo execInfo)
    {
        var executionChance = this.executionChance;
        for (var i = 0; i < mods.Count; i++)
        {
            ExecutionChanceModifier mod = mods[i] as ExecutionChanceModifier;
            if (mod != null && mod.CanApply(execInfo)) 
            {
                float value = CombatUtils.GetCalculatedScore(mod.ScoringType, mod.Value, this.executionChance);
                executionChance += value;
            }
        }

        // The clamp keeps the result within 0 to 100, so stacked bonuses cannot exceed a certain
        // roll.
        executionChance = Mathf.Clamp(executionChance, MinHitChance, MaxHitChance);

        return executionChance;
    }

    /// <summary>
    /// Updates the abilities hit chance based off of modifiers.
    /// </summary>
    /// <param name="mods">The modifiers that can affect the hit chance.</param>
    /// <param name="execInfo">The move execution info.</param>
    public void UpdateHitChance(List<Modifier> mods, MoveExecutionInfo execInfo)
    {
        // Starts from the configured hit chance each call so modifiers from an earlier execution
        // never carry over.
        EffectiveHitChance = hitChance;
        for (var i = 0; i < mods.Count; i++)
        {
            StatModifier mod = mods[i] as StatModifier;
            if (mod != null && mod.CanApply(execInfo))
            {
                float value = mod.GetValue(execInfo);
                HeroStat stat = mod.GetStat();
                // Only the hit chance stat counts here; other stat modifiers pass through
                // untouched.
                if (stat == HeroStat.HitChanceMod)
                {
                    // Percent values scale from the base hit chance, the same way as execution
                    // chance, and this result is not clamped.
                    EffectiveHitChance += CombatUtils.GetCalculatedScore(mod.ScoringType, value, HitChance);
                }

            }
        }
    }

    /// <summary>
    /// Finds all the targets of the CombatAbility using the TargetType.
    /// </summary>
    /// <param name="execInfo">The move execution info.</param>
    protected void GetAffectedTargets(MoveExecutionInfo execInfo, List<CombatantInstance> affectedTargets)
    {
        // The shared target list is swapped for a filtered copy only while targets are resolved,
        // then restored, so callers still see the full list.
        List<CombatantInstance> origList = execInfo.targetList;

        //clone the list to avoid side-effects
        List<CombatantInstance> newList = CombatUtils.GetCombatantList();
        newList.AddRange(execInfo.targetList);

        // Iterating backwards lets RemoveAt drop combatants without skipping the next entry. Only
        // targets whose dead state matches TargetsDead stay in the list.
        for (int i = newList.Count - 1; i >= 0; i--)
        {
            CombatantInstance combatant = newList[i];
            if (combatant.IsDead != this.TargetsDead)
            {
                newList.RemoveAt(i);
            }
        }

        execInfo.targetList = newList;
        CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, affectedTargets);
        execInfo.targetList = origList;

        // The temporary list goes back to the pool once targeting is done, so nothing may keep a
        // reference to newList.
        CombatUtils.PutCombatantList(newList);

        // Target modifiers on this ability narrow the resolved targets afterwards, in the order
        // they are listed.
        for (int i = 0, count = _modifiers.Count; i < count; i++)
        {
            ITargetModifier m = _modifiers[i] as ITargetModifier;
            if (m != null)
            {
                m.FilterTargets(affectedTargets, execInfo);
            }
        }
    }

    /// <summary>
    /// Executes the CombatAbility.
    /// </summary>
    /// <param name="moveMods">The modifiers used in the move.</param>
    /// <param name="execInfo">The move execution info.</param>
    public List<AbilityHistory> Execute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        var abilityHistory = new List<AbilityHistory>();
        // Move modifiers come before this ability's own modifiers in the combined list, and both
        // are used for the two chance rolls.
        var modList = new List<Modifier>(moveMods.Count + _modifiers.Count);
        modList.AddRange(moveMods);
        modList.AddRange(_modifiers);

        var executionChance = CalculateExecutionChance(modList, execInfo);
        UpdateHitChance(modList, execInfo);

        var executed = CombatUtils.RollAbilityExecutionChance(executionChance);

        if (executed)
        {
            // Subclass effects run before child abilities, so children see this ability's results
            // and any hit target it pushed.
            var historyList = OnExecute(moveMods, execInfo);        
            abilityHistory.AddRange(historyList);
            for (int i = 0, count = Abilities.Count; i < count; i++)
            {
                var a = Abilities[i];
                if (a.CanExecute(execInfo))
                {
                    // Children receive only the move modifiers, not this ability's own modifiers.
                    historyList = a.Execute(moveMods, execInfo);
                    abilityHistory.AddRange(historyList);
                }
            }
            // Pops the entry this execution's hits left on the stack once the children are done,
            // so ParentAbilityHit resolves to this ability only while its children run. This pop
            // happens only when the ability executed.
            execInfo.targetHitList.Pop();
       }

        return abilityHistory;
    }

    /// <summary>
    /// Abstract method to load specific properties for the CombatAbility.
    /// </summary>
    /// <param name="json">The properties to load the CombatAbility.</param>
    protected abstract void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails);


    /// <summary>
    /// Abstract method to execute CombatAbility. All results of the ability are recorded.
    /// </summary>
    /// <param name="moveMods">The modifiers used in the move.</param>
    /// <param name="execInfo">The move execution info.</param>
    /// <returns>A list of the results of the ability.</returns>
    protected abstract List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo);

    /// <summary>
    /// Determines of the CombatAbility is valid.
    /// </summary>
    /// <returns>A boolean that is true if the CombatAbility is valid.</returns>
    public bool IsValid(bool validateChildren)
    {
        string error = Validate(validateChildren);
        return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// Returns the reason why the CombatAbility is not valid.
    /// </summary>
    /// <returns>An empty string if the CombatAbility is valid.</returns>
    public string Validate(bool validateChildren)
    {
        StringBuilder error = new StringBuilder();
        if (validateChildren)
        {
            // Child checks only report that something failed; the child's own message is not
            // copied into this one.
            if (_requirements.Exists(requirement => !string.IsNullOrEmpty(requirement.Validate(true))))
            {
                error.AppendLine("• A child requirement is not valid.");
            }

            if (_modifiers.Exists(modifier => !string.IsNullOrEmpty(modifier.Validate(true))))
            {
                error.AppendLine("• A child modifier is not valid.");
            }

            if (_abilities.Exists(ability => !string.IsNullOrEmpty(ability.Validate(true))))
            {
                error.AppendLine("• A child ability is not valid.");
            }
        }

        // Zero counts as invalid, even though a zero chance is a value the clamp allows.
        if (hitChance <= 0)
        {
            error.AppendLine("• Hit Chance must be grater than zero.");
        }

        if (executionChance <= 0)
        {
            error.AppendLine("• Execution Chance must be grater than zero.");
        }

        // Subclass errors are appended last, with no separator added before them.
        error.Append(OnValidate());
        return error.ToString();
    }

    /// <summary>
    /// The CombatAbility specific implemenation of Validate.
    /// </summary>
    protected abstract string OnValidate();

    /// <summary>
    /// Applies the death CombatAbility to the given CombatantInstance
    /// </summary>
    /// <param name="target">The combatant instance.</param>
    protected AbilityHistory ApplyDeath(CombatantInstance target)
    {
        // The death record is tagged with the death ability type even when called from another
        // ability, so playback treats it as a death.
        AbilityHistory ability = new AbilityHistory();
        ability.abilityType = DeathCombatAbility.TypeID;
        ability.choreographyId = string.Empty;
        ability.ability = this;

        ExecutionHistory execution = new ExecutionHistory();
        execution.targetId = target.Id;
        // A value of 1 marks one death applied.
        execution.value = 1;

        AbilityExecutionResultType result = AbilityExecutionResultType.Hit;
        // An immune target survives and is recorded as PositiveImmune; ReceiveDeath is skipped
        // only in that case.
        if (target.IsImmuneToEffect(BattleManager.ImmunityType.Death))
        {
            target.SurviveDeath();
            result = AbilityExecutionResultType.PositiveImmune;
        }
        execution.executionResult = result;

        if (result != AbilityExecutionResultType.PositiveImmune)
        {
            target.ReceiveDeath();
        }

        ability.executionList.Add(execution);
        return ability;
    }
}
