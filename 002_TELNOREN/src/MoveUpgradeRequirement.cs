/*
 * Requires every selected target to have reached at least a given common or ascension upgrade
 * level for one move id. MeetsRequirement takes the targets from the move execution, filters them
 * by alive status and counts passes against the target count; a target with no upgrade record for
 * the move fails. OnValidate reports an empty move id and a level below 1.
 */
using System;
using System.Text;
using System.Collections.Generic;

public class MoveUpgradeRequirement : Requirement
{
    public const string TypeID = "MoveUpgradeRequirement";

    /// <summary>
    /// Selects which level of the move's upgrade record is compared: CommonLevel for Common,
    /// AscensionLevel for Ascension.
    /// </summary>
    public enum MoveUpgradeType
    {
        Common,
        Ascension
    }

    [Json.Parsable("TargetType")]
    [CombatAbilityToolEditableField("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [CombatAbilityToolEditableField("Target Status", "")]
    [Json.Parsable("TargetStatus")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Json.Parsable("MoveId")]
    [CombatAbilityToolEditableField("Move Id", "")]
    [CombatAbilityToolDefaultToMoveId]
    private string _moveId;

    [Json.Parsable("UpgradeType")]
    [CombatAbilityToolEditableField("Upgrade Type", "")]
    private MoveUpgradeType _upgradeType;

    [Json.Parsable("UpgradeLevel")]
    [CombatAbilityToolEditableField("Upgrade Level", "")]
    private int _upgradeLevel;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public CombatAbility.TargetStatusType TargetStatus {  get { return _targetStatus; } set { _targetStatus = value; } }
    public string MoveId { get { return _moveId; } set { _moveId = value; } }
    public MoveUpgradeType UpgradeType { get { return _upgradeType; } set { _upgradeType = value; } }
    public int UpgradeLevel { get { return _upgradeLevel; } set { _upgradeLevel = value; } }

    public MoveUpgradeRequirement() { }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool retVal = true;

        // When CanApply is false, the requirement passes without checking any target.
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
        _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        _moveId = json["MoveId"].AsString;
        _upgradeType = Json.Converter.AsEnum<MoveUpgradeType>(json["UpgradeType"]);
        _upgradeLevel = json["UpgradeLevel"].AsInt;
    }

    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();
        if (string.IsNullOrEmpty(_moveId))
        {
            builder.AppendLine("• Move Id cannot be empty.");
        }

        if (_upgradeLevel < 1)
        {
            builder.AppendLine("• Upgrade Level must be greater than zero.");
        }

        return builder.ToString();
    }

    /// <summary>
    /// The threshold is the target count, so one failing target fails the whole requirement, and no
    /// targets means it passes.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
    {
        int count = 0;
        for (int i = 0, iend = combatants.Count; i < iend; ++i)
        {
            CombatantInstance combatant = combatants[i];
            bool result = false;
            // Find returns the first record with the same move id, or null when the target has
            // none, which leaves result false.
            CharacterInstance.MoveUpgradeInfo commonUpgradeInfo = combatant.MoveUpgrades.Find(mu => mu.MoveId == _moveId);
            if (commonUpgradeInfo != null)
            {
                // Example: UpgradeLevel 2 with Ascension and a record whose AscensionLevel is 3
                // gives 3 >= 2, so the target passes; under Common with a CommonLevel of 1 it
                // fails.
                int upgradeLevel = (_upgradeType == MoveUpgradeType.Common) ?
                    commonUpgradeInfo.CommonLevel : commonUpgradeInfo.AscensionLevel;
                result = upgradeLevel >= _upgradeLevel;
            }

            count += result ? 1 : 0;
        }
        return count >= minCombatantsToPass;
    }
}
