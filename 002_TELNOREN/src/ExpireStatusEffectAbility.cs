using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class was used in MoveHistory for the ability to remove a status effect ability after
/// the combat action is done player. There was an additional option to track dead character status effects.
/// Currently not used.
/// </summary>
public class ExpireStatusEffectAbility : CombatAbility
{
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectDetails)
    {
    }

    /// <param name="moveMods">The modifiers used in the move.</param>
    /// <param name="execInfo">The move execution info.</param>
    /// <returns>A list of the results of the ability.</returns>
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        return new List<AbilityHistory>();
    }

    protected override string OnValidate()
    {
        return string.Empty;
    }

    /// <summary>
    /// Builds a standalone move history in which the actor targets itself. It has one Hit execution
    /// with value 0, so playback can expire status effects without running a real move.
    /// </summary>
    public static MoveHistory GenerateExpireStatusEffectHistory(string actorId, MoveExecutionType executionType)
    {
        MoveHistory history = new MoveHistory();

        MoveModel move = new MoveModel();
        // Setup must run before use so the model and ability have their lists ready.
        move.Setup();
        move.Name = "expire_status_effect_move";

        ExpireStatusEffectAbility expireEffect = new ExpireStatusEffectAbility();
        expireEffect.Setup();

        List<ExecutionHistory> execList = new List<ExecutionHistory>();
        ExecutionHistory execution = new ExecutionHistory();
        execution.executionResult = AbilityExecutionResultType.Hit;
        execution.targetId = actorId;
        execution.value = 0;
        execList.Add(execution);

        List<AbilityHistory> abilityList = new List<AbilityHistory>();
        AbilityHistory ability = new AbilityHistory();
        ability.ability = expireEffect;
        ability.abilityType = expireEffect.Type;
        ability.choreographyId = string.Empty;
        ability.executionList = execList;
        abilityList.Add(ability);

        history.actorId = actorId;
        history.targetId = actorId;
        history.choreographyId = "apply_damage";
        history.moveId = move.Name;
        history.move = move;
        history.executionType = executionType;
        history.abilityHistoryList = abilityList;

        return history;
    }
}
