/*
 * Compares the acting combatant's level for one gear id with a configured value using a
 * configurable comparison. Unlike the target-based requirements, MeetsRequirement does not consult
 * CanApply and reads only execInfo.actor.
 */
using System.Text;

public class GearRequirement : Requirement
{
    public const string TypeID = "GearRequirement";

    [Json.Parsable("GearId")]
    [CombatAbilityToolEditableField("Gear Id", "")]
    private string _gearId;

    [Json.Parsable("ConditionalType")]
    [CombatAbilityToolEditableField("Conditional Type", "")]
    private CombatAbility.ConditionalOperationType _conditionalType;

    [Json.Parsable("TargetValue")]
    [CombatAbilityToolEditableField("Target Value", "")]
    private int _targetValue;

    public string GearId { get { return _gearId; } set { _gearId = value; } }
    public CombatAbility.ConditionalOperationType ConditionalType { get { return _conditionalType; } set { _conditionalType = value; } }
    public int TargetValue { get { return _targetValue; } set { _targetValue = value; } }

    public GearRequirement()
    {
        
    }

    #region Methods

    ///<summary>
    /// Validates whether or not the requirement has been met given a specific move execution.
    /// 
    /// Return value: true if the requirement has been met, false if not.
    ///</summary>
    /// 
    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        // The actual gear level is the first argument and the configured TargetValue the second,
        // so the comparison reads as level against target.
        int gearLevel = execInfo.actor.GetGearLevel(_gearId);
        return Helpers.CheckConditionalValue(gearLevel, _targetValue, _conditionalType);
    }

    #endregion
    protected override void OnLoad(Json.Value json)
    {
        _gearId = json["GearId"].AsString;
        _conditionalType = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["ConditionalType"]);
        _targetValue = json["TargetValue"].AsInt;
    }

    /// <summary>
    /// No field is checked, so an empty gear id is not reported.
    /// </summary>
    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();

        return builder.ToString();
    }
}
