/*
 * Checks that the targets chosen from the move execution, after filtering by alive status, all
 * carry one tag string, and lists setup problems for the tool. MeetsRequirement borrows a
 * combatant list, fills and filters it, scans it and hands it back, while OnValidate reports a
 * missing tag.
 */
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Passes only when every target of the configured status carries the configured tag string.
/// </summary>
public class CharacterTagRequirement : Requirement
{
    public const string TypeID = "CharacterTagRequirement";

    [Json.Parsable("TargetType")]
    [CombatAbilityToolEditableField("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [CombatAbilityToolEditableField("Target Status", "")]
    [Json.Parsable("TargetStatus")]
    private CombatAbility.TargetStatusType _targetStatus;

    [CombatAbilityToolEditableField("Tag", "")]
    [Json.Parsable("Tag")]
    private string _tag;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public string Tag { get { return _tag; } set { _tag = value; } }

    public CharacterTagRequirement()
    {

    }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        // check all targets for the right conditions
        bool retVal = true;

        // When CanApply is false nothing is checked and the requirement passes.
        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, combatants);
            TargetUtils.FilterTargetsByAliveStatus(_targetStatus, combatants);
            
            // The loop stops at the first target whose Tags lack _tag; an empty target list leaves
            // retVal true.
            for(int i = 0; i < combatants.Count && retVal; ++i)
            {
                CombatantInstance combatant = combatants[i];
                if(!combatant.Tags.Contains(_tag))
                {
                    retVal = false;
                }
            }

            CombatUtils.PutCombatantList(combatants);
        }

        return retVal;
    }

    protected override void OnLoad(Json.Value json)
    {
        _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        // The tag is read as a plain string; a null or empty value is reported by OnValidate
        // rather than rejected here.
        _tag = json["Tag"].AsString;
    }

    /// <summary>
    /// Each problem is one bulleted line; an empty result means no problem was found.
    /// </summary>
    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();
        if (string.IsNullOrEmpty(_tag))
        {
            builder.AppendLine("• Tag cannot be empty.");
        }

        return builder.ToString();
    }
}
