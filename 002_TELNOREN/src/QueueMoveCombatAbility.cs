using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The Queue Move Ability causes the target to queue an additional action.
/// </summary>
public class QueueMoveCombatAbility : CombatAbility
{
    //This is a valid id for ability types.
    public const string TypeID = "QueueMoveCombatAbility";

    public enum TargetOverrideType
    {
        Default = 0,
        Caster = 1,
        CasterTarget = 2,
        RandomEnemy = 3
    }

    //Specific Move ID this ability will try to queue up.
    [Json.Parsable("MoveId"), CombatAbilityToolEditableField("Move ID")]
    private string _moveId;

    //The fallback Move ID type this ability will try to queue up.
    [Json.Parsable("AbilityMoveType"), CombatAbilityToolEditableField("Ability Move Type")]
    private AbilityMoveType _abilityMoveType;

    //An optional targeting behavior override for the queued move.
    [Json.Parsable("TargetOverride"), CombatAbilityToolEditableField("Target Override")]
    private TargetOverrideType _targetOverride;

    //An optional phase requirement for the queued move.
    [Json.Parsable("PhaseRequirement"), CombatAbilityToolEditableField("Phase Requirement")]
    private MoveExecutionType _phaseRequirement;

    //The phase in which the queued move will be executed
    [Json.Parsable("QueuedExecutionPhase"), CombatAbilityToolEditableField("Queued Execution Phase")]
    private MoveExecutionType _queuedExecutionPhase;

    //An option to ignore the queued move's cooldown
    [Json.Parsable("IgnoreCooldown"), CombatAbilityToolEditableField("Ignore Ability Cooldown")]
    private bool _ignoreCooldown;

    public QueueMoveCombatAbility() { }

    public string MoveId
    {
        get { return _moveId; }
    }

    public AbilityMoveType MoveType
    {
        get { return _abilityMoveType; }
    }

    public TargetOverrideType TargetOverride
    {
        get { return _targetOverride; }
    }

    public MoveExecutionType PhaseRequirement
    {
        get { return _phaseRequirement; }
    }

    public MoveExecutionType QueuedExecutionPhase
    {
        get { return _queuedExecutionPhase; }
    }

    public bool IgnoreCooldown
    {
        get { return _ignoreCooldown; }
    }

    //Load the ability from Json values (and try to convert).
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _moveId = json["MoveId"].AsString;
        _abilityMoveType = Json.Converter.AsEnum<AbilityMoveType>(json["AbilityMoveType"]);
        _targetOverride = Json.Converter.AsEnum<TargetOverrideType>(json["TargetOverride"]);
        _phaseRequirement = Json.Converter.AsEnum<MoveExecutionType>(json["PhaseRequirement"]);
        _queuedExecutionPhase = Json.Converter.AsEnum<MoveExecutionType>(json["QueuedExecutionPhase"]);
        _ignoreCooldown = Json.Converter.AsBoolean(json["IgnoreCooldown"]);
    }

    //Ability's execution logic.
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        List<AbilityHistory> returnedList = new List<AbilityHistory>();
        
        //Get what targets are we affecting with this ability?
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        GetAffectedTargets(execInfo, targets);

        //Create new combat event.
        AbilityHistory combatEventHistory = new AbilityHistory();
        combatEventHistory.choreographyId = ChoreographyId;
        combatEventHistory.abilityType = base.GetType().ToString();
        combatEventHistory.ability = this;

        List<TargetHitInfo> targetHitList = new List<TargetHitInfo>();

        // Pushed before the phase check and the loop, so the stack has this entry even on an early
        // return.
        execInfo.targetHitList.Push(targetHitList); // Push this onto the stack straight away, so nested abilities can take effect.

        // None means any phase; any other value must equal the current execution phase or nothing
        // happens and no event is returned.
        if (_phaseRequirement != MoveExecutionType.None && _phaseRequirement != execInfo.executionType)
        {
            return returnedList;
        }

        //Apply all effects to targets
        for (int index = 0, end = targets.Count; index < end; index++)
        {
            CombatantInstance target = targets[index];
            if (target.IsDead)
            {
                continue;
            }

            //Process ability's used by player is flagged. It will always hit.
            bool hit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

            ExecutionHistory executionHistory = null;


            //Hit or miss? Miss will not queue the additional move.
            if (hit)
            {
                //Get queued up move
                MoveInstance moveInstance = GetMove(_moveId, _abilityMoveType, target);

                if (moveInstance != null)
                {
                    bool targetIsFriendly = execInfo.actor.FactionID == target.FactionID;

                    CombatantInstance priorityTarget = GetPriorityTarget(execInfo, _targetOverride, targetIsFriendly);
                    // Skipping here records no history and no hit for this target even though the
                    // roll hit.
                    if (priorityTarget == null) continue;

                    //Queue move to the target
                    target.QueueMoveExecution(_queuedExecutionPhase, moveInstance, target, execInfo.targetList, priorityTarget, IgnoreCooldown);
                }

                //Fill execution history.
                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = AbilityExecutionResultType.Hit;
                executionHistory.targetId = target.Id;

                targetHitList.Add(new TargetHitInfo(target, executionHistory.executionResult));
            }
            else
            {
                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
                executionHistory.targetId = target.Id;
            }

            combatEventHistory.executionList.Add(executionHistory);
        }

        CombatUtils.PutCombatantList(targets);

        if (combatEventHistory.executionList.Count > 0)
        {
            returnedList.Add(combatEventHistory);
        }

        return returnedList;
    }

    /// <summary>
    /// Finds a move within a combatant, given a move ID or a move type. The move ID is checked for validity first.
    /// </summary>
    private MoveInstance GetMove(string moveId, AbilityMoveType moveType, CombatantInstance target)
    {
        MoveInstance returnedMove = null;

        // Search for a skill via id or via type
        for (int i = 0; i < target.MoveList.Count; i++)
        {
            MoveInstance move = target.MoveList[i];
            // A non-empty MoveId wins over the type; the last match in MoveList is kept, not the
            // first.
            if (!string.IsNullOrEmpty(moveId))
            {
                if (move.Id == moveId)
                {
                    returnedMove = move;
                }
            }
            else if (move.Type == moveType)
            {
                returnedMove = move;
            }
        }

        return returnedMove;
    }

    /// <summary>
    /// Resolves one living target for the queued move; returns null unless exactly one living
    /// candidate remains.
    /// </summary>
    private CombatantInstance GetPriorityTarget(MoveExecutionInfo execInfo, TargetOverrideType targetOverride, bool targetIsFriendly)
    {
        CombatantInstance priorityTarget = execInfo.priorityTarget;

        List<CombatantInstance> targets = CombatUtils.GetCombatantList();

        switch (targetOverride)
        {
            case TargetOverrideType.Default:
                // Adds the priority target only when there is one; otherwise the list stays empty.
                if (priorityTarget != null)
                {
                    targets.Add(priorityTarget);
                }
                break;
            case TargetOverrideType.Caster:
                CombatSimHelpers.GetTargetsFromExecInfo(execInfo, CombatAbility.AbilityTargetType.Caster, targets);
                break;
            case TargetOverrideType.CasterTarget:
                CombatSimHelpers.GetTargetsFromExecInfo(execInfo, CombatAbility.AbilityTargetType.CasterTarget, targets);
                break;
            case TargetOverrideType.RandomEnemy:
                // Picks the target type from whether the queuing target shares the actor's
                // faction.
                CombatAbility.AbilityTargetType enemyTargetType = targetIsFriendly ? CombatAbility.AbilityTargetType.EnemyRandom : CombatAbility.AbilityTargetType.FriendlyRandom;

                List<CombatantInstance> potentialRandomEnemyTargets = CombatUtils.GetCombatantList();
                CombatSimHelpers.GetTargetsFromExecInfo(execInfo, enemyTargetType, potentialRandomEnemyTargets);

                // Walks backwards so RemoveAt does not skip items.
                for (int i = potentialRandomEnemyTargets.Count -1; i >= 0; i--)
                {
                    if (potentialRandomEnemyTargets[i].IsDead)
                    {
                        potentialRandomEnemyTargets.RemoveAt(i);
                    }
                }

                if (potentialRandomEnemyTargets.Count > 0)
                {
                    IRandomNumberGenerator rng = CombatUtils.BattleRandomNumberGenerator;
                    // Uses the battle's own generator so results match on playback; the upper
                    // bound is exclusive.
                    int randomIndex = rng.Range(0, potentialRandomEnemyTargets.Count);
                    targets.Add(potentialRandomEnemyTargets[randomIndex]);
                }

                CombatUtils.PutCombatantList(potentialRandomEnemyTargets);

                break;
        }

        // Caster or CasterTarget returning several combatants gives null, not the first of them.
        if (targets != null && targets.Count == 1 && !targets[0].IsDead)
        {
            priorityTarget = targets[0];
        }
        else
        {
            priorityTarget = null;
        }

        CombatUtils.PutCombatantList(targets);
        return priorityTarget;
    }

    //Simple validation check to make sure the Data Ability is correctly made.
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();

        return sb.ToString();
    }
}
