/// <summary>
/// Marks a stunned character: it cannot act on its turns while the modifier lasts
/// (CombatantInstance.IsStunned, CanAct), so its turn passes without a move.
/// </summary>
public class StunModifier : Modifier
{
	public const string TypeID = "StunModifier";

	/// <summary>
	/// No fields of its own; its effect comes from its type.
	/// </summary>
	protected override string OnValidate()
	{
		return string.Empty;
	}
}
