/*
 * Removes status effects carrying one tag from the combatants an ability affects, but only from
 * those the hit roll lands on. OnExecute first gathers candidate modifier or move pairs from every
 * affected combatant. It then rolls a hit for each living combatant and logs Hit or Miss, and
 * finally removes the candidates whose owner was hit. The hit list is pushed onto the execution
 * info, and the history is returned only when at least one living target was processed.
 */
using System.Collections.Generic;
using System.Text;

public class RemoveByTagAbility : CombatAbility
{
    public const string TypeID = "RemoveByTagAbility";

    [CombatAbilityToolEditableFieldAttribute("Modifier Tag", "")]
    [Json.Parsable("ModifierTag")]
    private StatusEffectTagOptions modifierTag;

    [CombatAbilityToolEditableFieldAttribute("Amount To Remove", "")]
    [Json.Parsable("AmountToRemove")]
    private int amountToRemove;

    [CombatAbilityToolEditableFieldAttribute("Apply Per Character", "")]
    [Json.Parsable("ApplyPerCharacter")]
    private bool applyPerCharacter;

    public StatusEffectTagOptions ModifierTag { get { return modifierTag; } set { modifierTag = value; } }
    public int AmountToRemove { get { return amountToRemove; } set { amountToRemove = value; } }
    public bool ApplyPerCharacter { get { return applyPerCharacter; } set { applyPerCharacter = value; } }

    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        // The three fields are read straight from the data. AmountToRemove must be positive for
        // OnValidate to pass.
        modifierTag = Json.Converter.AsEnum<StatusEffectTagOptions>(json["ModifierTag"]);
        amountToRemove = json["AmountToRemove"].AsInt;
        applyPerCharacter = json["ApplyPerCharacter"].AsBoolean;
    }

    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        List<AbilityHistory> historyList = new List<AbilityHistory>();

        // This list comes from CombatUtils.GetCombatantList and goes back through PutCombatantList
        // once both loops below are done.
        List<CombatantInstance> allTargets = CombatUtils.GetCombatantList();
        this.GetAffectedTargets(execInfo, allTargets);

        AbilityHistory history = new AbilityHistory();
        history.choreographyId = this.ChoreographyId;
        history.abilityType = this.GetType().ToString();
        history.ability = this;

        // Candidates are chosen before any hit roll, of every kind, with no type filter and any
        // stat. Candidates of missed combatants are then skipped, not replaced, so fewer than
        // amountToRemove effects may be removed.
        List<CombatantModifierPair> potentialTargets = CombatSimHelpers.GetModifiersFromCombatants(allTargets, modifierTag, ModifierKindOptions.All, amountToRemove, applyPerCharacter, null, HeroStat.Any);

        List<TargetHitInfo> targetHitInfos = new List<TargetHitInfo>();
        int count = allTargets.Count;
        for (int i = 0; i < count; i++)
        {
            CombatantInstance combatant = allTargets[i];
            // Dead combatants get no history entry at all. Example: three targets, one dead and
            // one missed, give two history entries and one TargetHitInfo.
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
            // Matches by reference against the combatants that were hit.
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
        // Pushed even when nobody was hit, so each call adds exactly one entry to the stack.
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
        if (amountToRemove <= 0)
        {
            error.AppendLine("• Amount to remove field must be positive");
        }

        return error.ToString();
    }
}
