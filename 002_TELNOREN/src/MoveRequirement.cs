/*
 * Tests whether each target does or does not have a move with a given id in its owned moves, its
 * applied moves, or either list. MeetsRequirement selects the targets from the move execution,
 * filters them by alive status and requires every one of them to pass.
 * CheckCombatantsForConditionIndividual picks the lists and inverts the result for NotPresent, and
 * ContainsMove performs the id search. OnValidate reports an empty move id.
 */
using System;
using System.Text;
using System.Collections.Generic;


public class MoveRequirement : Requirement
{
    public const string TypeID = "MoveRequirement";
    /// <summary>
    /// Owned reads MoveList, Applied reads AppliedMoveList, and All accepts a match in either.
    /// </summary>
    public enum MoveListConditionalCheck
    {
        Owned,
        Applied,
        All
    }

    /// <summary>
    /// Present passes a target holding the move; NotPresent passes a target that lacks it in every
    /// checked list.
    /// </summary>
    public enum MoveConditionalCheck
    {
        Present,
        NotPresent
    }

    [CombatAbilityToolEditableField("Target Type", "")]
    [Json.Parsable("TargetType")]
    private CombatAbility.AbilityTargetType targetType;

    [CombatAbilityToolEditableField("Target Status", "")]
    [Json.Parsable("TargetStatus")]
    private CombatAbility.TargetStatusType targetStatus;

    [CombatAbilityToolEditableField("Move Id", "")]
    [Json.Parsable("MoveId")]
    private string moveId;

    [CombatAbilityToolEditableField("Move List To Check", "")]
    [Json.Parsable("MoveListToCheck")]
    private MoveListConditionalCheck moveListToCheck;

    [CombatAbilityToolEditableField("Check Condition", "")]
    [Json.Parsable("CheckCondition")]
    private MoveConditionalCheck checkCondition;

    public CombatAbility.AbilityTargetType TargetType { get { return targetType; } set { targetType = value; } }
    public CombatAbility.TargetStatusType TargetStatus { get { return targetStatus; } set { targetStatus = value; } }
    public string MoveId {  get { return moveId; } set { moveId = value; } }
    public MoveListConditionalCheck MoveListToCheck { get { return moveListToCheck; } set { moveListToCheck = value; } }
    public MoveConditionalCheck CheckCondition { get { return checkCondition; } set { checkCondition = value; } }

    public MoveRequirement() { }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool retVal = true;

        // When CanApply is false, the requirement passes without checking targets.
        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

            // Check for each one individual
            retVal = CheckCombatantsForConditionIndividual(combatants, combatants.Count);
            
            CombatUtils.PutCombatantList(combatants);
        }

        return retVal;
    }

    protected override void OnLoad(Json.Value json)
    {
        targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        moveId = json["MoveId"].AsString;
        moveListToCheck = Json.Converter.AsEnum<MoveListConditionalCheck>(json["MoveListToCheck"]);
        checkCondition = Json.Converter.AsEnum<MoveConditionalCheck>(json["CheckCondition"]);
    }

    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();
        if (string.IsNullOrEmpty(moveId))
        {
            builder.AppendLine("• Move Id cannot be empty.");
        }

        return builder.ToString();
    }

    /// <summary>
    /// The threshold passed in is the target count, so every target must pass and an empty list
    /// passes.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
    {
        int count = 0;
        for(int i = 0, iend = combatants.Count; i < iend; ++i)
        {
            CombatantInstance combatant = combatants[i];
            bool result = false;
            if (moveListToCheck == MoveListConditionalCheck.Owned || moveListToCheck == MoveListConditionalCheck.All)
            {
                List<MoveInstance> moveList = combatant.MoveList;
                result = ContainsMove(moveList, moveId);
            }

            if (moveListToCheck == MoveListConditionalCheck.Applied || moveListToCheck == MoveListConditionalCheck.All)
            {
                List<MoveInstance> appliedMoveList = combatant.AppliedMoveList;
                // With All, the applied list is searched only if the owned list had no match.
                result = result || ContainsMove(appliedMoveList, moveId);
            }

            // Because && binds tighter than ||, this is (found and Present) or (not found and
            // NotPresent). Example: Applied with NotPresent and the move only in MoveList gives
            // found false, so the target passes.
            result = result && checkCondition == MoveConditionalCheck.Present ||
                !result && checkCondition == MoveConditionalCheck.NotPresent;

            count += result ? 1 : 0;
        }
        return count >= minCombatantsToPass;
    }

    /// <summary>
    /// Linear search comparing ids with string.Equals; the local moveId holds each move's id and
    /// hides the field, whose value arrives as moveIdToCheck. After a match, || skips further
    /// Equals calls, but the loop still walks the rest of the list.
    /// </summary>
    private bool ContainsMove(List<MoveInstance> moveList, string moveIdToCheck)
    {
        bool retVal = false;
        for (int i = 0, iend = moveList.Count; i < iend; ++i)
        {
            MoveInstance move = moveList[i];
            string moveId = move.Id;
            retVal = retVal || moveId.Equals(moveIdToCheck);
        }

        return retVal;
    }
}
