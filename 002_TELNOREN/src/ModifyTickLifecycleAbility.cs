using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The Modify Tick Lifecycle Ability changes the tick lifecycle value of the target's modifers, by the respective Operation Type.
/// </summary>
public class ModifyTickLifecycleAbility : CombatAbility
{
    // This is a valid id for ability types.
    public const string TypeID = "ModifyTickLifecycleAbility";
    
    // Only allow specific type of modifier tag.
    [Json.Parsable("ModifierTag"), CombatAbilityToolEditableField("Modifier Tag")]
    private StatusEffectTagOptions _modifierTag;

    // Only allow specific type of modifier kind.
    [Json.Parsable("ModifierKind"), CombatAbilityToolEditableField("Modifier Kind")]
    private ModifierKindOptions _modifierKind;

    // Checks whether or not to check for the specific modifier type.
    [Json.Parsable("SpecifyModType"), CombatAbilityToolEditableField("Specify Modifier Type")]
    private bool _specifyModType;

    // Specfic modifier type to check for.
    [Json.Parsable("ModifierType"), CombatAbilityToolTypeField(typeof(Modifier), true, false), CombatAbilityToolEditableField("Modifier Type")]
    private string _modifierType;

    // The specific stats modified a StatModifier to check for.
    [Json.Parsable("ModifierStat"), CombatAbilityToolEditableField("Modifier Stat")]
    private HeroStat _modifierStat;

    // The value to adjust the ModifierTickLifecycle by.
    [Json.Parsable("AdjustmentValue"), CombatAbilityToolEditableField("Adjustment Value")]
    private int _adjustmentValue;

    // Operation to modify ModifierTickLifecycle.
    [Json.Parsable("AdjustmentAction"), CombatAbilityToolEditableField("Adjustment Action")]
    private AdjustmentActionType _adjustmentAction;

    public ModifyTickLifecycleAbility() { }

    public StatusEffectTagOptions ModifierTag
    {
        get { return _modifierTag; }
        set { _modifierTag = value; }
    }

    public ModifierKindOptions ModifierKind
    {
        get { return _modifierKind; }
        set { _modifierKind = value; }
    }

    public bool SpecifyModType
    {
        get { return _specifyModType; }
        set { _specifyModType = value; }
    }

    public string ModifierType
    {
        get { return _modifierType; }
        set { _modifierType = value; }
    }

    public HeroStat ModifierStat
    {
        get { return _modifierStat; }
        set { _modifierStat = value; }
    }

    public int AdjustmentValue
    {
        get { return _adjustmentValue; }
        set { _adjustmentValue = value; }
    }

    public AdjustmentActionType AdjustmentAction
    {
        get { return _adjustmentAction; }
        set { _adjustmentAction = value; }
    }

    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _modifierTag = Json.Converter.AsEnum<StatusEffectTagOptions>(json["ModifierTag"]);
        _modifierKind = Json.Converter.AsEnum<ModifierKindOptions>(json["ModifierKind"]);
        _specifyModType = json["SpecifyModType"].AsBoolean;
        _modifierType = json["ModifierType"].AsString;
        _modifierStat = Json.Converter.AsEnum<HeroStat>(json["ModifierStat"]);
        _adjustmentValue = json["AdjustmentValue"].AsInt;
        _adjustmentAction = Json.Converter.AsEnum<AdjustmentActionType>(json["AdjustmentAction"]);
    }

    /// <summary>
    /// Ability's execution logic.
    /// </summary>
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        List<AbilityHistory> returnedList = new List<AbilityHistory>();

        //Get a list of combatants that are affected by the Ability's AffectedCombatant checks.
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        GetAffectedTargets(execInfo, targets);

        // Create new combat event.
        AbilityHistory combatEventHistory = new AbilityHistory();
        combatEventHistory.choreographyId = ChoreographyId;
        combatEventHistory.abilityType = base.GetType().ToString();
        combatEventHistory.ability = this;

        // Null means no type filter; the type string is used only when SpecifyModType is set.
        string overrideModType = _specifyModType ? _modifierType : null;

        // Matches are gathered over all affected targets before any hit roll; only those later hit
        // are adjusted.
        List<CombatantModifierPair> potentialTargets = CombatSimHelpers.GetCombatantsWithModsAndMoves(targets, _modifierTag, _modifierKind, overrideModType, _modifierStat);

        // The total value to adjust by => value * operationtype.
        int totalValue = (int)_adjustmentAction * AdjustmentValue;

        List<TargetHitInfo> targetHitList = new List<TargetHitInfo>();

        // Look for the specfied modifier type on targetted combatants.
        for (int i = 0, iEnd = targets.Count; i < iEnd; i++)
        {
            CombatantInstance target = targets[i];

            if (target.IsDead)
            {
                continue;
            }

            bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

            ExecutionHistory execHistory = null;

            if (hit)
            {
                execHistory = new ExecutionHistory();
                execHistory.executionResult = AbilityExecutionResultType.Hit;
                // Records the planned adjustment even when the target has no matching modifier or
                // move.
                execHistory.value = totalValue;
                execHistory.targetId = target.Id;

                targetHitList.Add(new TargetHitInfo(target, execHistory.executionResult));
            }
            else // Miss or resist the adjustment.
            {
                execHistory = new ExecutionHistory();
                execHistory.executionResult = AbilityExecutionResultType.Miss;
                execHistory.targetId = target.Id;
            }

            combatEventHistory.executionList.Add(execHistory);
        }

        for (int i = 0; i < potentialTargets.Count; i++)
        {
            // Linear search per pair, so the cost grows with matches times hits.
            if (targetHitList.FindIndex(x => x.Target == potentialTargets[i].combatantInstance) >= 0)
            {
                // A pair carries either a modifier or a move; the modifier wins when both are set.
                if (potentialTargets[i].characterModifier != null)
                {
                    potentialTargets[i].combatantInstance.AdjustModifierTickLifecycle(potentialTargets[i].characterModifier, totalValue);
                }
                else if (potentialTargets[i].moveInstance != null)
                {
                    potentialTargets[i].combatantInstance.AdjustMoveTickLifecycle(potentialTargets[i].moveInstance, totalValue);
                }
            }
        }

        CombatUtils.PutCombatantList(targets);

        execInfo.targetHitList.Push(targetHitList);

        if (combatEventHistory.executionList.Count > 0)
        {
            returnedList.Add(combatEventHistory);
        }

        return returnedList;
    }

    /// <summary>
    /// Simple validation check to make sure the Data Ability is correctly made.
    /// </summary>
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();
        if (_specifyModType && string.IsNullOrEmpty(_modifierType))
        {
            sb.AppendLine("'Modifier Type' cannot be null if you select 'Specify Modifier Type'.");
        }
        // Comparing to 0 treats the zero HeroStat value as None.
        if (_specifyModType && _modifierType == "StatModifier" && _modifierStat == 0)
        {
            sb.AppendLine("'Modifier Stat' cannot be 'None' if you select 'Specify Modifier Type' and set 'Modifier Type' to 'StatModifier'");
        }
        // Zero is rejected too; the sign comes from AdjustmentAction, not from this value.
        if (AdjustmentValue <= 0)
        {
            sb.AppendLine("• Adjustment Value needs to be non-negative.");
        }
        if (_adjustmentAction == AdjustmentActionType.None)
        {
            sb.AppendLine("• Adjustment Action needs to be defined.");
        }
        return sb.ToString();
    }
}
