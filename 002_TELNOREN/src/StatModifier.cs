using System.Collections.Generic;
using System.Text;
using Json;

/// <summary>
/// Changes one hero stat while it applies: on a character it raises or lowers the stat
/// (CombatantInstance.GetModifierStat), on a move or ability it adds to the ability's own value
/// (hit chance, shields, revive ...). Flat values add as they are, Percent values are a 0-100 share
/// of the base they are scored against.
/// </summary>
public class StatModifier : Modifier
{
	public const string TypeID = "StatModifier";

	#region Fields

	[CombatAbilityToolEditableField("Stat", "")]
	[Parsable("Stat")]
	private HeroStat _stat;

	[CombatAbilityToolEditableField("Value", "")]
	[Parsable("Value")]
	private float _value;

	[CombatAbilityToolEditableField("Scoring Type", "")]
	[Parsable("ScoringType")]
	private CombatAbility.StatScoringType _scoringType;

	public HeroStat Stat { get { return _stat; } set { _stat = value; } }
	public float Value { get { return _value; } set { _value = value; } }
	public CombatAbility.StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }

	#endregion

	#region Modifier

	protected override void OnLoad(Json.Value json)
	{
		_stat = Json.Converter.AsEnum<HeroStat>(json["Stat"]);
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

	protected override string OnGetSubType()
	{
		return _stat.ToString();
	}

	protected override float OnGetValue()
	{
		return _value;
	}

	#endregion

	public HeroStat GetStat()
	{
		return _stat;
	}

	/// <summary>
	/// The configured value plus the values of child stat modifiers on the same stat whose
	/// requirements pass for this execution. Example: 10 with a child of 5 that applies gives 15.
	/// </summary>
	public float GetValue(MoveExecutionInfo execInfo)
	{
		float result = _value;

		List<Modifier> children = Modifiers;
		for (int i = 0; i < children.Count; ++i)
		{
			StatModifier child = children[i] as StatModifier;
			if (child != null && child.GetStat() == _stat && child.CanApply(execInfo))
			{
				result += child.GetValue(execInfo);
			}
		}

		return result;
	}
}
