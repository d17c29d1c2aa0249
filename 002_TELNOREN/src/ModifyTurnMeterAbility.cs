using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The Modify Turn Meter Ability changes the turn meter of the target/s in the form of a percentage value between -100 and 100.
/// </summary>
public class ModifyTurnMeterAbility : CombatAbility {
    //This is a valid id for ability types.
    public const string TypeID = "ModifyTurnMeterAbility";

    [Json.Parsable("Percentage"), CombatAbilityToolEditableField("Percentage Value")]
    private int _percentage;

    [Json.Parsable("Operation"), CombatAbilityToolEditableField("Modify Operation")]
    private ModifyOperationType _operation;

    public enum ModifyOperationType {
        Addition = 0,
        Substraction = 1,
        Set = 2
    }

    //Empty constructor for the parser.
    public ModifyTurnMeterAbility() {}

    //Returns the speed adjustment
    public int Value { get { return _percentage; } set { _percentage = value; }}
    //Returns the type of operation to do when modifying the turn meter
    public ModifyOperationType Operation { get { return _operation; } set { _operation = value; } }

    //Load the ability from Json values (and try to convert).
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        //Redundant, but here is how to convert.
        _percentage = json["Percentage"].AsInt;
        //Converting an enum.
        _operation = Json.Converter.AsEnum<ModifyOperationType>(json[nameof(Operation)]);
    }

    //Ability's execution logic.
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        //We either add or substract the percent based on the ability using the Tick type.
        float valueModified = _percentage;

        //Process move modifiers.
        for (int index = 0; index < moveMods.Count; index++)
        {
            // Only TurnMeterValueModifiers count; other move modifiers are ignored here.
            TurnMeterValueModifier modifier = moveMods[index] as TurnMeterValueModifier;

            if (modifier != null && modifier.CanApply(execInfo))
            {
                float resultPercentage = modifier.GetValue(execInfo);
                // Each bonus is scored against the raw percentage, so bonuses add up rather than
                // compound.
                valueModified += CombatUtils.GetCalculatedScore(modifier.ScoringType, resultPercentage, _percentage);
            }
        }

        //This is for when ability has more than modifier.
        for (int index = 0; index < Modifiers.Count; index++)
        {
            TurnMeterValueModifier modifier = Modifiers[index] as TurnMeterValueModifier;

            if (modifier != null && modifier.CanApply(execInfo))
            {
                float percentageRes = modifier.GetValue(execInfo);
                valueModified += CombatUtils.GetCalculatedScore(modifier.ScoringType, percentageRes, _percentage);
            }
        }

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

            //Hit or miss? Miss will not apply any buff/debuff.
            if (hit)
            {
                //Whatever effect we are changing we will use the unit's maximum base value.
                float maxSpeedValue = target.MaxSpeed;
                // The percentage is of the target's MaxSpeed, e.g. 25 of MaxSpeed 1000 gives 250
                // turn meter.
                float perAmountConvertedToWhole = maxSpeedValue * valueModified / 100f;
                // Addition and Subtraction work from the target's current meter; Set replaces it.
                float result = target.CurrentSpeed;

                switch (_operation)
                {
                    case ModifyOperationType.Addition:
                        result += perAmountConvertedToWhole;
                        break;
                    case ModifyOperationType.Substraction:
                        result -= perAmountConvertedToWhole;
                        break;
                    case ModifyOperationType.Set:
                        // Set ignores the current meter, so a negative percentage can set it below
                        // zero.
                        result = perAmountConvertedToWhole;
                        break;
                    // An unknown operation logs an error but still writes the unchanged meter and
                    // records a Hit.
                    default:
                        LoggingManager.LogError(String.Concat("ModifyTurnMeterAbility: Modify operation type not supported (", _operation.ToString(), ")"));
                        break;
                }

                target.SetSpeed(result);

                //Fill execution history.
                executionHistory.value = (int)perAmountConvertedToWhole;
                executionHistory.executionResult = AbilityExecutionResultType.Hit;

                targetHitList.Add(new TargetHitInfo(target, executionHistory.executionResult));
            }
            else
            {
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
            }

            combatEventHistory.executionList.Add(executionHistory);
        }

        CombatUtils.PutCombatantList(targets);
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
        // Only the base value is bounded; modifiers can push the result beyond plus or minus 100.
        if (_percentage < -100 || _percentage > 100)
        {
            sb.AppendLine("• The Percentage field value must be between -100 and 100.");
        }

        return sb.ToString();
    }
}
