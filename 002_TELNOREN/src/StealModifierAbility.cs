/*
 * Takes status effects or moves away from the combatants an ability affects and hands them to a
 * second group of combatants. OnExecute selects candidate pairs and rolls a hit for each living
 * affected combatant. It removes the candidates owned by hit combatants and drops the rest from
 * the list. It then resolves recipients from ApplyTo and passes what was removed to
 * ApplyStolenModifiers, which either gives every living recipient a clone or moves each effect to
 * one random living recipient. Every application, including one blocked by immunity, adds its own
 * AbilityHistory built from an ability generated through AbilityFactory.
 */
using System.Collections.Generic;

public class StealModifierAbility : CombatAbility
{
    public const string TypeID = "StealModifierAbility";

    [CombatAbilityToolEditableFieldAttribute("Modifier Tag To Steal", "")]
    [Json.Parsable("ModifierTag")]
    private StatusEffectTagOptions _modifierTag;

    [CombatAbilityToolEditableFieldAttribute("Specify Modifier Type", "")]
    [Json.Parsable("SpecifyModType")]
    private bool _specifyModType;

    [CombatAbilityToolEditableFieldAttribute("Modifier Type", "")]
    [CombatAbilityToolTypeFieldAttribute(typeof(Modifier), true, false)]
    [Json.Parsable("ModifierType")]
    private string _modifierType;

    [CombatAbilityToolEditableFieldAttribute("Modifier Stat", "")]
    [Json.Parsable("ModifierStat")]
    private HeroStat _modifierStat;

    [CombatAbilityToolEditableFieldAttribute("Amount To Steal", "")]
    [Json.Parsable("AmountToSteal")]
    private int _amountToSteal;

    /// <summary>
    /// Passed to the selection step along with _amountToSteal. It shapes how many pairs are taken
    /// from whom, not how they are handed out.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Steal Per Character", "")]
    [Json.Parsable("StealPerCharacter")]
    private bool _stealPerCharacter;

    /// <summary>
    /// Chooses the recipients, which are resolved after the theft. OnValidate allows only the
    /// group, random and self types it lists.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Apply Stolen Mods To", "")]
    [Json.Parsable("ApplyTo")]
    private AbilityTargetType _applyTo;

    /// <summary>
    /// True clones every stolen effect onto each living recipient. False moves each original to one
    /// random recipient.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Apply Per Character", "")]
    [Json.Parsable("ApplyPerCharacter")]
    private bool _applyPerCharacter;

    public StatusEffectTagOptions ModifierTag { get { return _modifierTag; } set { _modifierTag = value; } }
    public bool SpecifyModType { get { return _specifyModType; } set { _specifyModType = value; } }
    public string ModifierType { get { return _modifierType; } set { _modifierType = value; } }
    public HeroStat ModifierStat { get { return _modifierStat; } set { _modifierStat = value; } }
    public int AmountToSteal { get { return _amountToSteal; } set { _amountToSteal = value; } }
    public bool StealPerCharacter { get { return _stealPerCharacter; } set { _stealPerCharacter = value; } }
    public AbilityTargetType ApplyTo { get { return _applyTo; } set { _applyTo = value; } }
    public bool ApplyPerCharacter { get { return _applyPerCharacter; } set { _applyPerCharacter = value; } }

    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _modifierTag = Json.Converter.AsEnum<StatusEffectTagOptions>(json["ModifierTag"]);
        _specifyModType = json["SpecifyModType"].AsBoolean;
        _modifierType = json["ModifierType"].AsString;
        _modifierStat = Json.Converter.AsEnum<HeroStat>(json["ModifierStat"]);
        _amountToSteal = json["AmountToSteal"].AsInt;
        _stealPerCharacter = json["StealPerCharacter"].AsBoolean;
        _applyTo = Json.Converter.AsEnum<AbilityTargetType>(json["ApplyTo"]);
        _applyPerCharacter = json["ApplyPerCharacter"].AsBoolean;
    }

    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        List<AbilityHistory> historyList = new List<AbilityHistory>();

        List<CombatantInstance> allTargets = CombatUtils.GetCombatantList();
        this.GetAffectedTargets(execInfo, allTargets);

        AbilityHistory history = new AbilityHistory();
        history.choreographyId = this.ChoreographyId;
        history.abilityType = this.GetType().ToString();
        history.ability = this;

        // The type filter applies only when _specifyModType is set; otherwise null is passed.
        string modType = _specifyModType ? _modifierType : null;

        // Kind is fixed to All here, and candidates are picked before any hit roll.
        List<CombatantModifierPair> potentialTargets = CombatSimHelpers.GetModifiersFromCombatants(allTargets, _modifierTag, ModifierKindOptions.All, _amountToSteal, _stealPerCharacter, modType, _modifierStat);

        List<TargetHitInfo> targetHitInfos = new List<TargetHitInfo>();
        int count = allTargets.Count;
        for ( int i = 0; i < count; i ++ )
        {
            CombatantInstance combatant = allTargets[i];

            if ( !combatant.IsDead )
            {
                // Only living combatants are rolled. Dead ones get no entry in the history or the
                // hit list.
                bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, combatant);
                ExecutionHistory execHistory = null;
                if ( hit )
                {
                    execHistory = new ExecutionHistory();
                    execHistory.executionResult = AbilityExecutionResultType.Hit;
                    execHistory.targetId = combatant.Id;

                    targetHitInfos.Add(new TargetHitInfo(combatant, execHistory.executionResult));
                }
                else
                {
                    execHistory = new ExecutionHistory();
                    execHistory.executionResult = AbilityExecutionResultType.Miss;
                    execHistory.targetId = combatant.Id;
                }

                history.executionList.Add(execHistory);
            }
        }

        // Walks backward so that RemoveAt(i) doesn't shift entries not yet visited. Afterwards
        // potentialTargets holds only pairs already removed from hit owners, and these are what
        // get handed on.
        for (int i = potentialTargets.Count - 1; i >= 0; i--)
        {
            CombatantModifierPair modifierInfo = potentialTargets[i];

            int index = targetHitInfos.FindIndex(x => x.Target == modifierInfo.combatantInstance);
            if (index >= 0)
            {
                if ( modifierInfo.characterModifier != null )
                {
                    // Removed from the owner now. The same pair object is used later to give the
                    // effect away.
                    modifierInfo.combatantInstance.RemoveModifier(modifierInfo.characterModifier);
                }
                else if (potentialTargets[i].moveInstance != null)
                {
                    modifierInfo.combatantInstance.RemoveMove(modifierInfo.moveInstance);
                }
            }
            else
            {
                // A missed owner keeps its effect, and the pair is dropped so that it is not given
                // away.
                potentialTargets.RemoveAt(i);
            }
        }

        CombatUtils.PutCombatantList(allTargets);
        execInfo.targetHitList.Push(targetHitInfos);

        if ( history.executionList.Count > 0 )
        {
            historyList.Add(history);
        }

        // A second list, separate from allTargets, which has already been handed back. It is
        // filled from ApplyTo, not from the ability's own target type.
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _applyTo, targets);

        // Only the effects that were removed above, from targets that were hit, are passed on.
        ApplyStolenModifiers(targets, potentialTargets, historyList);

        CombatUtils.PutCombatantList(targets);

        return historyList;
    }

    private void ApplyStolenModifiers(List<CombatantInstance> targets, List<CombatantModifierPair> stolenModifiers, List<AbilityHistory> historyList)
    {
        // Remove dead combatants from the target list
        for ( int i = targets.Count - 1; i >= 0; i -- )
        {
            CombatantInstance target = targets[i];
            if ( target.IsDead )
            {
                targets.RemoveAt(i);
            }
        }

        // In per-character mode, or when no target is left, each target gets a clone, and the source
        // instance is torn down once all clones are made.
        if ( _applyPerCharacter || targets.Count == 0 )
        {
            // Example: two stolen effects and three living recipients give six clones, six
            // histories and two teardowns. With no recipient left the inner loop never runs, so
            // each stolen effect is torn down without going anywhere.
            for ( int i = 0; i < stolenModifiers.Count; i++ )
            {
                CombatantModifierPair modifierInfo = stolenModifiers[i];
                for ( int j = 0; j < targets.Count; j ++ )
                {
                    CombatantInstance target = targets[j];
                    ApplyModifierToCombatant(target, modifierInfo, true, historyList);
                }

                // Torn down only after every recipient has its clone, because the clones read the
                // source's modifier, lifecycle and move Id.
                if ( modifierInfo.characterModifier != null )
                {
                    modifierInfo.characterModifier.Teardown();
                }
                else if ( modifierInfo.moveInstance != null )
                {
                    modifierInfo.moveInstance.Teardown();
                }
            }
        }
        else
        {
            // Reached only with at least one living recipient, so targets.Count is positive here.
            IRandomNumberGenerator rng = CombatUtils.BattleRandomNumberGenerator;
            for (int i = stolenModifiers.Count - 1; i >= 0; i--)
            {
                CombatantModifierPair modifierInfo = stolenModifiers[i];
                // Walking backward and removing as it goes leaves the caller's list empty when the
                // loop ends.
                stolenModifiers.RemoveAt(i);

                // Each effect draws its own index, so several effects may land on the same
                // recipient.
                int random = rng.Range(0, targets.Count);
                CombatantInstance target = targets[random];

                ApplyModifierToCombatant(target, modifierInfo, false, historyList);
            }
        }
    }

    private void ApplyModifierToCombatant(CombatantInstance c, CombatantModifierPair modifierInfo, bool cloneOriginal, List<AbilityHistory> history)
    {
        AbilityExecutionResultType execResult = AbilityExecutionResultType.Hit;

        if ( modifierInfo.characterModifier != null )
        {
            Modifier analogMod = modifierInfo.characterModifier.Modifier;
            Lifecycle analogLife = modifierInfo.characterModifier.Lifecycle;
            // Computed before the immunity checks. When an original is being moved, its lifecycle
            // owner is therefore switched even if the recipient turns out to be immune.
            LifecycleInstance newMoveLifecycleInstance = GetUpdatedLifecycle(modifierInfo.combatantInstance,
                                                                             c, modifierInfo.characterModifier.LifecycleInstance,
                                                                             cloneOriginal);

            // Because && binds tighter than ||, each line pairs one effect kind with the matching
            // immunity. Debuff-side immunity gives PositiveImmune and buff immunity gives
            // NegativeImmune, and in both cases nothing is added.
            if (analogMod.Tag == StatusEffectTagType.Debuff && c.IsImmuneToEffect(BattleManager.ImmunityType.Debuff) || 
                analogMod.GetType() == typeof(StunModifier) && c.IsImmuneToEffect(BattleManager.ImmunityType.Stun) ||
                analogMod.GetType() == typeof(EnrageModifier) && c.IsImmuneToEffect(BattleManager.ImmunityType.Enrage) ||
                analogMod.GetType() == typeof(AbilityBlockModifier) && c.IsImmuneToEffect(BattleManager.ImmunityType.AbilityBlock))
            {
                execResult = AbilityExecutionResultType.PositiveImmune;
            }
            else if (analogMod.Tag == StatusEffectTagType.Buff && c.IsImmuneToEffect(BattleManager.ImmunityType.Buff))
            {
                execResult = AbilityExecutionResultType.NegativeImmune;
            }
            else
            {
                // The recipient receives the same Modifier and Lifecycle objects; only the
                // LifecycleInstance may be new.
                c.AddModifier(analogMod, analogLife, newMoveLifecycleInstance);
            }
        }
        else
        {
            MoveInstance analogMove = modifierInfo.moveInstance;
            LifecycleInstance newMoveLifecycleInstance = GetUpdatedLifecycle(modifierInfo.combatantInstance,
                                                                             c, analogMove.LifecycleInstance,
                                                                             cloneOriginal);

            if (analogMove.StatusEffectTag == StatusEffectTagType.Debuff && c.IsImmuneToEffect(BattleManager.ImmunityType.Debuff))
            {
                execResult = AbilityExecutionResultType.PositiveImmune;
            }
            else if (analogMove.StatusEffectTag == StatusEffectTagType.Buff && c.IsImmuneToEffect(BattleManager.ImmunityType.Buff))
            {
                execResult = AbilityExecutionResultType.NegativeImmune;
            }
            else
            {
                MoveInstance instance = analogMove;
                if (cloneOriginal)
                {
                    // Cloning loads a fresh instance of the same move Id for the recipient.
                    // Otherwise the original instance moves over.
                    instance = c.LoadMoveFromCache(analogMove.Id);
                }
                // The instance gets the lifecycle prepared above, which carries over the ticks
                // already counted.
                instance.LifecycleInstance = newMoveLifecycleInstance;
                c.AddAppliedMove(instance);
            }
        }

        // Recorded for every recipient, whatever the result.
        AbilityHistory newHistory = GenerateAbilityHistory(modifierInfo, execResult, c);
        history.Add(newHistory);
    }

    private LifecycleInstance GetUpdatedLifecycle(CombatantInstance originalOwner, CombatantInstance newOwner, LifecycleInstance lifecycle, bool cloneOriginal)
    {
        // Without cloning, the original lifecycle is reused and changed in place.
        LifecycleInstance ret = lifecycle;
        if ( cloneOriginal )
        {
            // A clone copies only the owner and currentTicks.
            ret = new LifecycleInstance(lifecycle.owner);
            ret.currentTicks = lifecycle.currentTicks;
        }

        // Only an owner equal to the effect's previous holder is replaced. Example: an effect on
        // enemy E owned by E and stolen to ally A becomes owned by A, but if it was owned by the
        // caster it keeps that owner.
        if ( ret.owner == originalOwner )
        {
            ret.owner = newOwner;
        }

        return ret;
    }

    protected override string OnValidate()
    {
        // Returns at the first failure, so only one message is reported at a time, and
        // string.Empty means valid.
        if (_specifyModType && string.IsNullOrEmpty(_modifierType))
        {
            return "'Modifier Type' cannot be null if you select 'Specify Modifier Type'.";
        }

        if (_amountToSteal <= 0)
        {
            return "'Amount To Steal' must be a positive value.";
        }

        if (_specifyModType && _modifierType == "StatModifier" && _modifierStat == HeroStat.None)
        {
            return "'Modifier Stat' cannot be 'None' if you select 'Specify Modifier Type' and set " +
                   "'Modifier Type' to 'StatModifier'";
        }

        if (_applyTo != AbilityTargetType.EnemyAOE &&
            _applyTo != AbilityTargetType.FriendlyAOE &&
            _applyTo != AbilityTargetType.EnemyRandom &&
            _applyTo != AbilityTargetType.FriendlyRandom &&
            _applyTo != AbilityTargetType.TargetSelf &&
            _applyTo != AbilityTargetType.FriendlyAOEExcludeSelf)
        {
            return "'Apply Stolen Mods To' must be EnemyAOE, FriendlyAOE, FriendlyAOEExcludeSelf, EnemyRandom, FriendlyRandom or TargetSelf.";
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds a one-entry history whose ability is generated from the effect itself, as an
    /// ApplyModifierAbility or an ApplyMoveCombatAbility, with an empty choreography id.
    /// </summary>
    protected AbilityHistory GenerateAbilityHistory(CombatantModifierPair pair, AbilityExecutionResultType execResult, CombatantInstance target)
    {
        CombatAbility ability = null;

        if ( pair.characterModifier != null )
        {
            ability = AbilityFactory.GenerateAbility(pair.characterModifier.Modifier);
        }
        else
        {
            ability = AbilityFactory.GenerateAbility(pair.moveInstance);
        }

        AbilityHistory history = new AbilityHistory();
        history.choreographyId = string.Empty;
        history.abilityType = ability.Type;
        history.ability = ability;

        ExecutionHistory execHistory = new ExecutionHistory();
        execHistory.executionResult = execResult;
        execHistory.targetId = target.Id;

        history.executionList.Add(execHistory);

        return history;
    }
}
