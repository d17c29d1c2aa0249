/*
 * Passes only when every selected target's DamageType flags include all of the configured flags,
 * stopping at the first target that lacks one. Targets come from execInfo through the target type,
 * and the borrowed list is returned afterwards; if CanApply rejects the execution, the requirement
 * passes without checking anything.
 */
using System.Collections.Generic;
using System.Text;

public class CharacterAffinityRequirement : Requirement
{
    [CombatAbilityToolEditableField("Target Type", "")]
    [Json.Parsable("TargetType")]
    private CombatAbility.AbilityTargetType _targetType;

    [Json.Parsable("TargetStatus")]
    [CombatAbilityToolEditableField("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Json.Parsable("DamageType")]
    [CombatAbilityToolEditableField("Damage Type", "")]
    private BattleManager.DamageType _damageType;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public BattleManager.DamageType DamageType { get { return _damageType; } set { _damageType = value; } }

    public CharacterAffinityRequirement()
	{
	}

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        // check all targets for the right conditions
        bool retVal = true;

        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, combatants);

            // Having retVal in the loop condition ends the scan at the first failure. Example:
            // configured bits 0b0110 against a combatant with 0b0111 give 0b0110 and pass; against
            // 0b0100 they give 0b0100 and fail.
            for (int i = 0; i < combatants.Count && retVal; ++i)
            {
                CombatantInstance combatant = combatants[i];
                // From http://msdn.microsoft.com/en-us/library/system.enum.hasflag.aspx
                if ((combatant.DamageType & _damageType) != _damageType)
                {
                    retVal = false;
                }
            }

            CombatUtils.PutCombatantList(combatants);
        }

        return retVal;
    }

    /// <summary>
    /// Only the target type and damage type are read from JSON.
    /// </summary>
    protected override void OnLoad(Json.Value json)
    {
        _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _damageType = Json.Converter.AsEnum<BattleManager.DamageType>(json["DamageType"]);
    }

    /// <summary>
    /// Nothing is appended, so validation reports no problem for any setting.
    /// </summary>
    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();

        return builder.ToString();
    }
}
