using System.Collections.Generic;
using System.Text;
using Json;

/// <summary>
/// Lengthens (or with a negative value shortens) the tick lifecycle that an ApplyModifierAbility on
/// the same move or ability gives the modifier it applies.
/// </summary>
public class TickLifecycleModifier : Modifier
{
	public const string TypeID = "TickLifecycleModifier";

	[CombatAbilityToolEditableField("Adjustment Value", "")]
	[Parsable("AdjustmentValue")]
	private int _adjustmentValue;

	public int AdjustmentValue { get { return _adjustmentValue; } set { _adjustmentValue = value; } }

	protected override void OnLoad(Json.Value json)
	{
		_adjustmentValue = json["AdjustmentValue"].AsInt;
	}

	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();

		if (_adjustmentValue == 0)
		{
			sb.AppendLine("• Adjustment Value cannot be zero.");
		}

		return sb.ToString();
	}

	protected override float OnGetValue()
	{
		return _adjustmentValue;
	}

	/// <summary>
	/// Ticks to add: the configured value plus child tick modifiers whose requirements pass.
	/// </summary>
	public int GetAdjustmentValue(MoveExecutionInfo execInfo)
	{
		int result = _adjustmentValue;

		List<Modifier> children = Modifiers;
		for (int i = 0; i < children.Count; ++i)
		{
			TickLifecycleModifier child = children[i] as TickLifecycleModifier;
			if (child != null && child.CanApply(execInfo))
			{
				result += child.GetAdjustmentValue(execInfo);
			}
		}

		return result;
	}
}
