/// <summary>
/// Modifier indicating that a statuseffect applies a blocker
/// to prevent actions of combatant it is attached to.
/// </summary>
public class AbilityBlockModifier : Modifier
{
	public const string TypeID = "AbilityBlockModifier";

	public AbilityBlockModifier()
	{
	}

	/// <summary>
	/// Stub as there is no end result of Block.
	/// </summary>
	/// <returns>string.Empty since there is no modifier result</returns>
	protected override string OnValidate()
	{
		return string.Empty;
	}
}
