/*
 * Decides whether the combatants chosen from a move execution hold moves with a given ability
 * type, and builds itself from JSON. MeetsRequirement gathers targets by TargetType and filters
 * them by alive status. CheckCombatantsForConditionIndividual then counts matching moves for each
 * target in the chosen move lists, using NumberOfAbilityContained. In EachCombatant mode every
 * remaining target must pass the MoveCount comparison on its own; in any other mode the counts of
 * all targets are summed and compared once. OnSetup gives the evaluation mode a default, OnLoad
 * reads every field from JSON, and OnValidate rejects an empty ability type.
 */
using Json;
using System.Collections.Generic;
using System.Text;

public class AbilityRequirement : Requirement
{
    public new const string TypeID = "AbilityRequirement";

    /// <summary>
    /// Chooses which move lists are scanned: Owned reads MoveList, Applied reads AppliedMoveList,
    /// and All adds the counts from both.
    /// </summary>
    public enum MoveListConditionalCheck
    {
        Owned,
        Applied,
        All
    }

    [Parsable("TargetType")]
    [CombatAbilityToolEditableFieldAttribute("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [Parsable("TargetStatus")]
    [CombatAbilityToolEditableFieldAttribute("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Parsable("AbilityType")]
    [CombatAbilityToolEditableFieldAttribute("Ability Type", "")]
    [CombatAbilityToolTypeFieldAttribute(typeof(CombatAbility), true, false)]
    private string _abilityType;

    [Parsable("MoveListToCheck")]
    [CombatAbilityToolEditableFieldAttribute("Move List To Check", "")]
    private MoveListConditionalCheck _moveListToCheck;

    [Parsable("MoveCount")]
    [CombatAbilityToolEditableFieldAttribute("Move Count", "")]
    private int _moveCount;

    [Parsable("CheckCondition")]
    [CombatAbilityToolEditableFieldAttribute("Check Condition", "")]
    private CombatAbility.ConditionalOperationType _checkCondition;

    /// <summary>
    /// Sets how the counts are judged; the check treats every value other than EachCombatant as the
    /// combined check.
    /// </summary>
    [Parsable("TargetCheckType")]
    [CombatAbilityToolEditableFieldAttribute("Check Condition On", "")]
    private ModifierAndTagRequirement.TargetEvaluationType _targetCheckType;

    public CombatAbility.AbilityTargetType TargetType
    {
        get { return _targetType; }
        set { _targetType = value; }
    }

    public CombatAbility.TargetStatusType TargetStatus
    {
        get { return _targetStatus; }
        set { _targetStatus = value; }
    }
    
    public string AbilityType
    {
        get { return _abilityType; }
        set { _abilityType = value; }
    }

    public MoveListConditionalCheck MoveListToCheck
    {
        get { return _moveListToCheck; }
        set { _moveListToCheck = value; }
    }

    public ModifierAndTagRequirement.TargetEvaluationType TargetCheckType
    {
        get { return _targetCheckType; }
        set { _targetCheckType = value; }
    }

    public CombatAbility.ConditionalOperationType CheckCondition
    {
        get { return _checkCondition; }
        set { _checkCondition = value; }
    }

    public int MoveCount
    {
        get { return _moveCount; }
        set { _moveCount = value; }
    }

    protected override void OnSetup()
    {
        // EachCombatant is the default before any JSON is read; OnLoad overwrites it with the
        // loaded value.
        _targetCheckType = ModifierAndTagRequirement.TargetEvaluationType.EachCombatant;
    }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool meetsRequirement = true;
        // When CanApply fails, the requirement counts as met, so it only restricts executions it
        // applies to.
        if (CanApply(execInfo))
        {
            // The list taken here is handed back with PutCombatantList after the check; a return
            // added between the two would skip that hand-back.
            List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatantList);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatantList);

            // Passing the full target count means EachCombatant mode needs every filtered target
            // to pass. With no targets, 0 >= 0 holds and the requirement is met.
            meetsRequirement = CheckCombatantsForConditionIndividual(combatantList, combatantList.Count);
            CombatUtils.PutCombatantList(combatantList);
        }

        return meetsRequirement;
    }

    protected override void OnLoad(Value json)
    {
        _targetType = Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        _abilityType = json["AbilityType"].AsString;
        _moveListToCheck = Converter.AsEnum<MoveListConditionalCheck>(json["MoveListToCheck"]);
        _targetCheckType = Converter.AsEnum<ModifierAndTagRequirement.TargetEvaluationType>(json["TargetCheckType"]);
        _checkCondition = Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["CheckCondition"]);
        _moveCount = json["MoveCount"].AsInt;
    }
    
    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();

        // Messages are collected one per line; an empty string means the configuration passed.
        if (string.IsNullOrEmpty(_abilityType))
        {
            sb.AppendLine("• Ability Type cannot be empty.");
        }
        return sb.ToString();
    }
    
    /// <summary>
    /// soFar counts the combatants whose own count passes the comparison, and total sums all
    /// counts; both are always computed, and the mode picks which one decides. Example: with All,
    /// MoveCount 2 and a CheckCondition that treats MoveCount as a minimum, targets holding 3 and 0
    /// matching moves give soFar 1 of the 2 needed, so EachCombatant fails, while the combined
    /// check compares total 3.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
    {
        int soFar = 0;
        int total = 0;
        for (int i = 0, count = combatants.Count; i < count; i++)
        {
            CombatantInstance combatant = combatants[i];
            int containedThisCombatant = 0;
            if (_moveListToCheck == MoveListConditionalCheck.Owned ||
                _moveListToCheck == MoveListConditionalCheck.All)
            {
                List<MoveInstance> moveList = combatant.MoveList;
                // Under All, the two lists are counted separately and added, so a move present in
                // both lists adds to the count twice.
                containedThisCombatant += NumberOfAbilityContained(moveList, _abilityType);
            }

            if (_moveListToCheck == MoveListConditionalCheck.Applied ||
                _moveListToCheck == MoveListConditionalCheck.All)
            {
                List<MoveInstance> appliedMoveList = combatant.AppliedMoveList;
                containedThisCombatant += NumberOfAbilityContained(appliedMoveList, _abilityType);
            }

            total += containedThisCombatant;

            bool meetsCondition = Helpers.CheckConditionalValue(containedThisCombatant, MoveCount, CheckCondition);
            soFar += (meetsCondition ? 1 : 0);
        }

        if (_targetCheckType == ModifierAndTagRequirement.TargetEvaluationType.EachCombatant)
        {
            return soFar >= minCombatantsToPass;
        }
        else // Abilities Combined
        {
            return Helpers.CheckConditionalValue(total, _moveCount, _checkCondition);
        }
    }

    private int NumberOfAbilityContained(List<MoveInstance> moveList, string abilityToCheck)
    {
        int count = 0;
        for (int i = 0, numMoves = moveList.Count; i < numMoves; i++)
        {
            MoveInstance moveInstance = moveList[i];
            // HasAbilityType gives a yes or no for each move, so each move adds at most 1 to the
            // count.
            count += (moveInstance.HasAbilityType(abilityToCheck) ? 1 : 0);
        }
        return count;
    }
}
