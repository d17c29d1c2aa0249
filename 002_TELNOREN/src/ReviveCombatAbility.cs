/*
 * Brings dead combatants back with an amount derived from a base value, a scoring type and one
 * stat of each target. OnExecute first adds to the base StatValue every applicable StatModifier
 * for that stat, taken from the move's modifiers and then from the ability's own. It then rolls a
 * hit for each dead affected target. On a hit the score is floored to an int, passed to
 * ReceiveRevive and logged, while living targets are skipped.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ReviveCombatAbility : CombatAbility
{
    public const string TypeID = "ReviveCombatAbility";

    [CombatAbilityToolEditableFieldAttribute("Stat Value", "")]
    [Json.Parsable("StatValue")]
    private float _statValue;

    [CombatAbilityToolEditableFieldAttribute("Scoring Type", "")]
    [Json.Parsable("ScoringType")]
    private StatScoringType _scoringType;

    [CombatAbilityToolEditableFieldAttribute("Stat Modifier", "")]
    [Json.Parsable("StatModifier")]
    private HeroStat _statModifier;

    public float StatValue { get { return _statValue; } set { _statValue = value; } }
    public StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }
    public HeroStat StatModifier { get { return _statModifier; } set { _statModifier = value; } }

    /// <summary>
    /// Overridden to true, marking this ability as one aimed at dead combatants.
    /// </summary>
    public override bool TargetsDead { get { return true; } }

    protected override void OnSetup()
    {
        // Defaults to HP before loading. OnLoad then replaces it with the StatModifier entry from
        // the data.
        _statModifier = HeroStat.HP;
    }

    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _statValue = json["StatValue"].AsFloat;
        _scoringType = Json.Converter.AsEnum<StatScoringType>(json["ScoringType"]);
        _statModifier = Json.Converter.AsEnum<HeroStat>(json["StatModifier"]);
    }

    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        // Starts from the configured base value, and the two loops below only add to it.
        float unmodified = this.StatValue;
        for (int i = 0; i < moveMods.Count; i++)
        {
            Modifier modif = moveMods[i];
            System.Type modifType = modif.GetType();
            // The exact-type check means subclasses of StatModifier are not counted.
            if (modifType == typeof(StatModifier))
            {
                StatModifier statMod = modif as StatModifier;
                if (statMod.GetStat() == this.StatModifier && statMod.CanApply(execInfo))
                {
                    // Example: StatValue 20, one matching +10 modifier among the move's mods and
                    // one +5 on the ability give 35.
                    unmodified += statMod.GetValue(execInfo);
                }
            }
        }

        for ( int i = 0;  i < this.Modifiers.Count; i ++ )
        {
            Modifier modif = this.Modifiers[i];
            System.Type modifType = modif.GetType();
            if (modifType == typeof(StatModifier))
            {
                StatModifier statMod = modif as StatModifier;
                if (statMod.GetStat() == this.StatModifier && statMod.CanApply(execInfo))
                {
                    unmodified += statMod.GetValue(execInfo);
                }
            }
        }

        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        this.GetAffectedTargets(execInfo, targets);

        List<AbilityHistory> historyList = new List<AbilityHistory>();
        AbilityHistory history = new AbilityHistory();
        history.choreographyId = this.ChoreographyId;
        history.abilityType = this.GetType().ToString();
        history.ability = this;

        List<TargetHitInfo> targetHitInfos = new List<TargetHitInfo>();

        int numTargets = targets.Count;
        for (int i = 0; i < numTargets; i++)
        {
            CombatantInstance combatant = targets[i];
            // Living targets are skipped without any history entry, so only dead ones are rolled.
            if ( !combatant.IsDead )
            {
                continue;
            }

            ExecutionHistory execHistory = new ExecutionHistory();
            execHistory.targetId = combatant.Id;

            bool hit = this.alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, combatant);
            
            if (hit)
            {
                // The score combines the summed value with the target's own stat under ScoringType
                // and is then rounded down. For example, a score of 37.8 revives with 37.
                int reviveValue = Mathf.FloorToInt( CombatUtils.GetCalculatedScore( this.ScoringType, 
                                                                                    unmodified, 
                                                                                    combatant.GetStat(_statModifier) ) );
                combatant.ReceiveRevive(reviveValue);
                execHistory.value = reviveValue;
                execHistory.executionResult = AbilityExecutionResultType.Hit;

                targetHitInfos.Add(new TargetHitInfo(combatant, execHistory.executionResult));
            }
            else
            {
                execHistory.executionResult = AbilityExecutionResultType.Miss;
            }

            history.executionList.Add(execHistory);
        }

        CombatUtils.PutCombatantList(targets);
        // Pushed even when no one was revived, so each call adds one entry.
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
        // Any stat other than HP fails validation.
        if (_statModifier != HeroStat.HP)
        {
            error.AppendLine("• Stat modifier must be HP.");
        }
        return error.ToString();
    }
}
