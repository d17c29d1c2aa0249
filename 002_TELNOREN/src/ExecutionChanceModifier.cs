using System.Text;
using Json;

/// <summary>
/// Raises or lowers the chance that an ability executes at all (CombatAbility
/// CalculateExecutionChance); a Percent value is a 0-100 share of the ability's base chance.
/// </summary>
public class ExecutionChanceModifier : Modifier
{
	public const string TypeID = "ExecutionChanceModifier";

	[CombatAbilityToolEditableField("Value", "")]
	[Parsable("Value")]
	private float _value;

	[CombatAbilityToolEditableField("Scoring Type", "")]
	[Parsable("ScoringType")]
	private CombatAbility.StatScoringType _scoringType;

	public float Value { get { return _value; } set { _value = value; } }
	public CombatAbility.StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }

	protected override void OnLoad(Json.Value json)
	{
		_value = json["Value"].AsFloat;
		_scoringType = Json.Converter.AsEnum<CombatAbility.StatScoringType>(json["ScoringType"]);
	}

	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();

		if (_scoringType == CombatAbility.StatScoringType.None)
		{
			sb.AppendLine("• Scoring Type needs to be defined.");
		}

		return sb.ToString();
	}

	protected override float OnGetValue()
	{
		return _value;
	}
}
