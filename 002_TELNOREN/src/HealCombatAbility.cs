using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Heal ability: same flow as damage, but heals, records NegativeImmune for heal-immune targets,
/// and emits no death events.
/// </summary>
public class HealCombatAbility : CombatAbility
{
    //This is a valid id for ability types.
    public const string TypeID = "HealCombatAbility";

    [Json.Parsable("StatValue"), CombatAbilityToolEditableField("Stat Value")]
    private float _statValue;

    [Json.Parsable("ScoringType"), CombatAbilityToolEditableField("Scoring Type")]
    private StatScoringType _scoringType;

    [Json.Parsable("StatModifier"), CombatAbilityToolEditableField("Stat Modifier")]
    private HeroStat _statModifier;

    //Empty constructor for the parser.
    public HealCombatAbility(){}

    //Returns the heal by percentage or flat value?
    public float StatValue { get { return _statValue; } set { _statValue = value; } }
    //Returns how the score is calculated
    public StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }
    //Returns the target modifier stat. Example: Intelligence, HealMod, etc.
    public HeroStat StatModifier { get { return _statModifier; } set { _statModifier = value; } }

    //Ability's setup
    protected override void OnSetup()
    {

        //Default stat values.
        _statModifier = HeroStat.Intelligence;
    }

    //Load the ability from Json values (and try to convert).
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        //Redundant, but here is how to convert.
        _statValue = json[nameof(StatValue)].AsFloat;
        //Converting an enum.
        _scoringType = Json.Converter.AsEnum<StatScoringType>(json[nameof(ScoringType)]);
        _statModifier = Json.Converter.AsEnum<HeroStat>(json[nameof(StatModifier)]);
    }

    private void ProcessModifiers(List<Modifier> moveMods, List<Modifier> abilityMods, MoveExecutionInfo execInfo, ref float statValue, ref float critChanceModValue, ref float critDamageModValue)
    {
        List<Modifier> totalMods = CombatUtils.GetModifierList();
        totalMods.AddRange(moveMods);
        totalMods.AddRange(abilityMods);

        float originalCritChancePerc = execInfo.actor.GetStat(HeroStat.CriticalChance);
        float originalCritDamagePerc = execInfo.actor.GetStat(HeroStat.CriticalDamage);

        for (int index = 0; index < totalMods.Count; index++)
        {
            StatModifier modifier = totalMods[index] as StatModifier;

            if (modifier != null && modifier.CanApply(execInfo))
            {
                //Modifier value percentage.
                float result = modifier.GetValue(execInfo);

                //Check what stat is being modified.
                HeroStat stat = modifier.GetStat();

                // A modifier on the heal stat counts once here and never also adds to crit.
                if (stat == this._statModifier)
                {
                    // Scored against the unmodified StatValue, so modifiers add and do not
                    // compound.
                    statValue += CombatUtils.GetCalculatedScore(modifier.ScoringType, result, StatValue);
                }
                else if (stat == HeroStat.CriticalChance)
                {
                    critChanceModValue += CombatUtils.GetCalculatedScore(modifier.ScoringType, result, originalCritChancePerc);
                }
                else if (stat == HeroStat.CriticalDamage)
                {
                    critDamageModValue += CombatUtils.GetCalculatedScore(modifier.ScoringType, result, originalCritDamagePerc);
                }
            }
        }
    }

    //Ability's execution logic.
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        float statTotalValue = _statValue;
        float critChanceCalcVal = 0f;
        float critDamageCalcVal = 0f;

        //Process Move and ability's modifiers.
        ProcessModifiers(moveMods, _modifiers, execInfo, ref statTotalValue, ref critChanceCalcVal, ref critDamageCalcVal);
        
        //Get what targets are we affecting with this ability?
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        GetAffectedTargets(execInfo, targets);

        //List of combat events that will be returned.
        List<AbilityHistory> returnedList = new List<AbilityHistory>();

        //Create new combat event.
        AbilityHistory combatEventHistory = new AbilityHistory();
        combatEventHistory.choreographyId = ChoreographyId;
        combatEventHistory.abilityType = base.GetType().ToString();
        combatEventHistory.ability = this;

        List<TargetHitInfo> targetHitList = new List<TargetHitInfo>();

        //Apply all effects to targets
        float heroStatValue = execInfo.actor.GetStat(_statModifier);
        for (int index = 0, end = targets.Count; index < end; index++)
        {
            CombatantInstance target = targets[index];
            if(target.IsDead)
            {
                continue;
            }

            //Create new execution history.
            ExecutionHistory executionHistory = new ExecutionHistory();
            executionHistory.targetId = target.Id;

            //Process ability's used by player is flagged. It will always hit.
            bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);
            
            //Hit or miss? Miss will not apply any heal.
            if (hit)
            {
                AbilityExecutionResultType resultType = AbilityExecutionResultType.Hit;

                // HP uses the value as a raw percentage; any other stat scores it against the
                // actor's stat value.
                float statValueChecked = _statModifier == HeroStat.HP ? statTotalValue : CombatUtils.GetCalculatedScore(ScoringType, statTotalValue, heroStatValue);
                int healValue = CombatUtils.CalculateHealScoreV2(execInfo.actor, target, _statModifier, statValueChecked);

                // Heals based on HP never crit; others can, through the damage crit formula.
                if (_statModifier != HeroStat.HP)
                {
                    //Determine if it was a critical hit.
                    if (CombatUtils.RollCriticalHitChance(execInfo.actor, critChanceCalcVal))
                    {
                        resultType = AbilityExecutionResultType.CriticalHit;
                        healValue = CombatUtils.DetermineCriticalHitDamage(execInfo.actor, healValue, critDamageCalcVal);
                    }
                }

                // Checked after the crit roll, so immunity zeroes even a critical heal.
                if (target.IsImmuneToEffect(BattleManager.ImmunityType.Healing))
                {
                    resultType = AbilityExecutionResultType.NegativeImmune;
                    healValue = 0;
                }

                //Apply heal.
                target.ReceiveHealing(healValue);

                //Fill execution history.
                executionHistory.value = healValue;
                executionHistory.executionResult = resultType;

                targetHitList.Add(new TargetHitInfo(target, resultType));
            }
            else
            {
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
            }

            combatEventHistory.executionList.Add(executionHistory);
        }

        CombatUtils.PutCombatantList(targets);
        // Pushed even if no target was hit, to keep one stack entry per ability.
        execInfo.targetHitList.Push(targetHitList);

        if (combatEventHistory.executionList.Count > 0)
        {
            returnedList.Add(combatEventHistory);
        }
        return returnedList;
    }

    //Simple validation check to make sure the Data Ability is correctly made.
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();
        if(_statModifier != HeroStat.Intelligence && _statModifier != HeroStat.HealMod && _statModifier != HeroStat.HP)
        {
            sb.AppendLine("• Stat modifier must be Intelligence, HealMod or HP.");
        }

        if (_statModifier == HeroStat.HP && _scoringType != CombatAbility.StatScoringType.Percent)
        {
            sb.AppendLine("• Scoring Type must be Percent when applying True Heal (HP).");
        }

        if (_statModifier == HeroStat.HP)
        {
            // Zero passes here, unlike the damage check, despite the message saying 1.
            if (_statValue < 0f || _statValue > 100f)
            {
                sb.AppendLine("• Stat Value must be between 1 and 100");
            }
        }


        return sb.ToString();
    }
}
