using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Damage ability: rolls hit per living target, scales damage off the actor's chosen stat, may
/// crit, and records one history event plus a death event for each target it kills.
/// </summary>
public class DamageCombatAbility : CombatAbility
{
    //This is a valid id for ability types.
    public const string TypeID = "DamageCombatAbility";

    //Ability fields, all Stat* means the corresponding value in CombatantInstance.Stats.
    [Json.Parsable("StatValue"), CombatAbilityToolEditableField("Stat Value")]
    private float _statValue;

    [Json.Parsable("ScoringType"), CombatAbilityToolEditableField("Scoring Type")]
    private StatScoringType _scoringType;

    [Json.Parsable("StatModifier"), CombatAbilityToolEditableField("Stat Modifier")]
    private HeroStat _statModifier;

    [Json.Parsable("BypassShields"), CombatAbilityToolEditableField("Bypass Shields")]
    private bool _bypassShields;

    //Empty constructor for the parser.
    public DamageCombatAbility() {}

    //Returns the damage by percentage or flat value?
    public float StatValue { get { return _statValue; } set { _statValue = value; } }
    //Returns how the score is calculated.
    public StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }
    //Returns the target modifier stat. Example: AtkMod, SpcMod, etc.
    public HeroStat StatModifier { get { return _statModifier; } set { _statModifier = value; } }
    //Return if it bypasses enemy shield reducing damage
    public bool BypassShields { get { return _bypassShields; } set { _bypassShields = value; } }

    //Ability's setup
    protected override void OnSetup()
    {
        //Default stat values.
        _statModifier = HeroStat.AtkMod;
    }

    //Load the ability from Json values (and try to convert).
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        //Redundant, but here is how to convert.
        _statValue = json[nameof(StatValue)].AsFloat;
        //Converting an enum.
        _scoringType = Json.Converter.AsEnum<StatScoringType>(json[nameof(ScoringType)]);
        _statModifier = Json.Converter.AsEnum<HeroStat>(json[nameof(StatModifier)]);
        _bypassShields = json[nameof(BypassShields)].AsBoolean;
    }

    /// <summary>
    /// Sums move and ability StatModifiers into three running totals; a modifier counts once, into
    /// the first matching bucket, so one on the damage stat never also adds to crit.
    /// </summary>
    private void ProcessModifiers(List<Modifier> moveMods, List<Modifier> abilityMods, MoveExecutionInfo execInfo, ref float statValue, ref float critChanceModValue, ref float critDamageModValue)
    {
        // Pooled list from CombatUtils; it is filled with move modifiers first, then the ability's
        // own.
        List<Modifier> totalMods = CombatUtils.GetModifierList();
        totalMods.AddRange(moveMods);
        totalMods.AddRange(abilityMods);

        // Crit modifiers are scored against the actor's current crit stats, not against the
        // ability's StatValue.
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

                if (stat == this._statModifier)
                {
                    // Scored against StatValue (the unmodified field), so several modifiers stack
                    // additively instead of compounding.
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
        // Starts from the raw field; ProcessModifiers adds onto it, while crit totals start at
        // zero and hold only the bonus.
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
        // Death events are kept apart so they follow the main event in the returned list.
        List<AbilityHistory> deathEventsList = new List<AbilityHistory>();

        //Create new combat event.
        AbilityHistory combatEventHistory = new AbilityHistory();
        combatEventHistory.choreographyId = ChoreographyId;
        // Gives the concrete runtime type name, not "DamageCombatAbility" literally, when a
        // subclass runs this.
        combatEventHistory.abilityType = base.GetType().ToString();
        combatEventHistory.ability = this;

        List<TargetHitInfo> targetHitList = new List<TargetHitInfo>();

        //Apply all effects to targets
        float heroStatValue = execInfo.actor.GetStat(StatModifier);

        for (int index = 0, end = targets.Count; index < end; index++)
        {
            CombatantInstance target = targets[index];
            if (target.IsDead)
            {
                continue;
            }

            //Create new execution history.
            ExecutionHistory executionHistory = new ExecutionHistory();
            executionHistory.targetId = target.Id;

            //Process ability's used by player is flagged. It will always hit.
            bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

            //Hit or miss? Miss will not apply any damage.
            if (hit)
            {
                AbilityExecutionResultType resultType = AbilityExecutionResultType.Hit;

                //Get base damage
                float statValueChecked = _statModifier == HeroStat.HP ? statTotalValue : CombatUtils.GetCalculatedScore(ScoringType, statTotalValue, heroStatValue);
                int damage = CombatUtils.DetermineDamageV2(execInfo.actor, target, this.StatModifier, statValueChecked);

                //Determine if it was a critical hit. Check for critical immunity status.
                if (_statModifier != HeroStat.HP && !target.IsImmuneToEffect(BattleManager.ImmunityType.Critical))
                {
                    if (CombatUtils.RollCriticalHitChance(execInfo.actor, critChanceCalcVal))
                    {
                        resultType = AbilityExecutionResultType.CriticalHit;
                        damage = CombatUtils.DetermineCriticalHitDamage(execInfo.actor, damage, critDamageCalcVal);
                    }
                }

                // Runs after the crit roll, so an immune target still uses up the roll but records
                // PositiveImmune with 0 damage.
                if (target.IsImmuneToEffect(BattleManager.ImmunityType.Damage))
                {
                    resultType = AbilityExecutionResultType.PositiveImmune;
                    damage = 0;
                }

                //Apply damage.
                target.ReceiveDamage(damage, _bypassShields);

                // Checked right after damage so the death event matches this hit.
                if (target.IsDead)
                {
                    deathEventsList.Add(ApplyDeath(target));
                }

                //Fill execution history.
                executionHistory.value = damage;
                executionHistory.executionResult = resultType;

                targetHitList.Add(new TargetHitInfo(target, resultType));
            }
            else
            {
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
            }

            combatEventHistory.executionList.Add(executionHistory);
        }

        // Returns the pooled target list; targets must not be used after this.
        CombatUtils.PutCombatantList(targets);
        // Pushed even when empty so nested abilities see one entry per executed ability.
        execInfo.targetHitList.Push(targetHitList);

        // When every target was already dead, no event is returned, including death events.
        if (combatEventHistory.executionList.Count > 0)
        {
            returnedList.Add(combatEventHistory);
            returnedList.AddRange(deathEventsList);
        }
        return returnedList;
    }

    //Simple validation check to make sure the Data Ability is correctly made.
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();
        if(_statModifier != HeroStat.AtkMod && _statModifier != HeroStat.SpcMod && _statModifier != HeroStat.HP)
        {
            sb.AppendLine("• Stat modifier must be AtkMod, SpcMod or HP.");
        }

        if (_statModifier == HeroStat.HP && _scoringType != CombatAbility.StatScoringType.Percent)
        {
            sb.AppendLine("• Scoring Type must be Percent when applying True Damage (HP).");
        }

        if (_statModifier == HeroStat.HP)
        {
            // Zero is rejected here, unlike the heal check, so HP damage must be above 0 and at
            // most 100.
            if (_statValue <= 0f || _statValue > 100f)
            {
                sb.AppendLine("• Stat Value must be between 1 and 100");
            }
        }


        return sb.ToString();
    }
}
