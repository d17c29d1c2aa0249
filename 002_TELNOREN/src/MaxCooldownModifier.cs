using Json;

/// <summary>
/// Changes the cooldown a move starts after it is used (MoveInstance.GetAdjustedCooldown): a move
/// with cooldown 3 and a modifier of -1 that applies waits 2 turns. The result never goes below 0.
/// </summary>
public class MaxCooldownModifier : Modifier
{
	public const string TypeID = "MaxCooldownModifier";

	[CombatAbilityToolEditableField("Value", "")]
	[Parsable("Value")]
	private int _value;

	public int Value { get { return _value; } set { _value = value; } }

	protected override void OnLoad(Json.Value json)
	{
		_value = json["Value"].AsInt;
	}

	protected override string OnValidate()
	{
		return string.Empty;
	}

	protected override float OnGetValue()
	{
		return _value;
	}
}
