/*
 * Removes matching status effects or moves from the combatants an ability affects, limited to
 * those whose hit roll succeeds. Selection filters by tag, kind, an optional modifier type and a
 * stat, and caps the count with the amount and per-character settings. OnExecute picks candidates
 * first, rolls hits for living combatants and logs each as Hit or Miss. It then removes only the
 * candidates owned by hit combatants. OnValidate collects every configuration error at once, one
 * per line.
 */
using System.Collections.Generic;
using System.Text;

public class RemoveModifierOrMoveAbility : CombatAbility
{
    public const string TypeID = "RemoveModifierOrMoveAbility";

    [CombatAbilityToolEditableFieldAttribute("Modifier Tag", "")]
    [Json.Parsable("ModifierTag")]
    private StatusEffectTagOptions _modifierTag;

    [CombatAbilityToolEditableFieldAttribute("Modifier Kind", "")]
    [Json.Parsable("ModifierKind")]
    private ModifierKindOptions _modifierKind;

    [CombatAbilityToolEditableFieldAttribute("Specify Modifier Type", "")]
    [Json.Parsable("SpecifyModType")]
    private bool _specifyModType;

    /// <summary>
    /// Used as a filter only when _specifyModType is set. Otherwise the selection receives null for
    /// the type.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Modifier Type", "")]
    [CombatAbilityToolTypeFieldAttribute(typeof(Modifier), true, false)]
    [Json.Parsable("ModifierType")]
    private string _modifierType;

    /// <summary>
    /// Passed to the selection on every run. OnValidate requires it to be something other than None
    /// when the type filter is StatModifier.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Modifier Stat", "")]
    [Json.Parsable("ModifierStat")]
    private HeroStat _modifierStat;

    [CombatAbilityToolEditableFieldAttribute("Amount To Remove", "")]
    [Json.Parsable("AmountToRemove")]
    private int _amountToRemove;

    /// <summary>
    /// Passed to the selection along with _amountToRemove. How the two combine is decided inside
    /// CombatSimHelpers.GetModifiersFromCombatants.
    /// </summary>
    [CombatAbilityToolEditableFieldAttribute("Apply Per Character", "")]
    [Json.Parsable("ApplyPerCharacter")]
    private bool _applyPerCharacter;

    public StatusEffectTagOptions ModifierTag { get { return _modifierTag; } set { _modifierTag = value; } }
    public ModifierKindOptions ModifierKind { get { return _modifierKind; } set { _modifierKind = value; } }
    public bool SpecifyModType { get { return _specifyModType; } set { _specifyModType = value; } }
    public string ModifierType { get { return _modifierType; } set { _modifierType = value; } }
    public HeroStat ModifierStat { get { return _modifierStat; } set { _modifierStat = value; } }
    public int AmountToRemove { get { return _amountToRemove; } set { _amountToRemove = value; } }
    public bool ApplyPerCharacter { get { return _applyPerCharacter; } set { _applyPerCharacter = value; } }

    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _modifierTag = Json.Converter.AsEnum<StatusEffectTagOptions>(json["ModifierTag"]);
        _modifierKind = Json.Converter.AsEnum<ModifierKindOptions>(json["ModifierKind"]);
        _specifyModType = json["SpecifyModType"].AsBoolean;
        _modifierType = json["ModifierType"].AsString;
        _modifierStat = Json.Converter.AsEnum<HeroStat>(json["ModifierStat"]);
        _amountToRemove = json["AmountToRemove"].AsInt;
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

        // Example: with _specifyModType false and _modifierType set to "StatModifier", null is
        // still sent, so the stored type has no effect.
        string modType = _specifyModType ? _modifierType : null;

        // Unlike RemoveByTagAbility, kind and stat come from the data rather than being fixed to
        // All and Any.
        List<CombatantModifierPair> potentialTargets = CombatSimHelpers.GetModifiersFromCombatants(allTargets, _modifierTag, _modifierKind, _amountToRemove, _applyPerCharacter, modType, _modifierStat);

        List<TargetHitInfo> targetHitInfos = new List<TargetHitInfo>();
        int count = allTargets.Count;
        for (int i = 0; i < count; i++)
        {
            CombatantInstance combatant = allTargets[i];
            // Only living combatants are rolled and logged. A dead one stays out of both the
            // history and the hit list.
            if (!combatant.IsDead)
            {
                bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, combatant);
                ExecutionHistory execHistory = null;
                if (hit)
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

        for (int i = 0; i < potentialTargets.Count; i++)
        {
            // A candidate counts only if its owner appears among the hit combatants. A missed
            // owner keeps its effects.
            int index = targetHitInfos.FindIndex(x => x.Target == potentialTargets[i].combatantInstance);
            if (index >= 0)
            {
                if (potentialTargets[i].characterModifier != null)
                {
                    potentialTargets[i].combatantInstance.RemoveModifier(potentialTargets[i].characterModifier);
                }
                else if (potentialTargets[i].moveInstance != null)
                {
                    potentialTargets[i].combatantInstance.RemoveMove(potentialTargets[i].moveInstance);
                }
            }
        }

        CombatUtils.PutCombatantList(allTargets);
        // Pushed even when empty, so each call adds exactly one entry.
        execInfo.targetHitList.Push(targetHitInfos);

        if (history.executionList.Count > 0)
        {
            historyList.Add(history);
        }

        return historyList;
    }

    protected override string OnValidate()
    {
        StringBuilder error = new StringBuilder();

        // Each check appends a line instead of returning, so the result lists every failure, and
        // an empty string means valid. Example: type filter on, type StatModifier, stat None and
        // amount 0 together give two lines.
        if (_specifyModType && string.IsNullOrEmpty(_modifierType) )
        {
            error.AppendLine("'Modifier Type' cannot be null if you select 'Specify Modifier Type'.");
        }

        if (_amountToRemove <= 0)
        {
            error.AppendLine("'Amount To Remove' must be a positive value.");
        }

        if (_specifyModType && _modifierType == "StatModifier" && _modifierStat == HeroStat.None)
        {
            error.AppendLine("'Modifier Stat' cannot be 'None' if you select 'Specify Modifier Type' and set " +
                             "'Modifier Type' to 'StatModifier'");
        }

        return error.ToString();
    }
}
