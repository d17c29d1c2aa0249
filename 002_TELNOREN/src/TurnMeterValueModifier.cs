using System.Collections.Generic;
using System.Text;
using Json;

/// <summary>
/// Adds to the turn meter change of a ModifyTurnMeterAbility on the same move or ability; a
/// Percent value is a 0-100 share of the ability's own percentage.
/// </summary>
public class TurnMeterValueModifier : Modifier
{
	public const string TypeID = "TurnMeterValueModifier";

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

	/// <summary>
	/// The configured value plus child turn meter modifiers whose requirements pass.
	/// </summary>
	public float GetValue(MoveExecutionInfo execInfo)
	{
		float result = _value;

		List<Modifier> children = Modifiers;
		for (int i = 0; i < children.Count; ++i)
		{
			TurnMeterValueModifier child = children[i] as TurnMeterValueModifier;
			if (child != null && child.CanApply(execInfo))
			{
				result += child.GetValue(execInfo);
			}
		}

		return result;
	}
}
