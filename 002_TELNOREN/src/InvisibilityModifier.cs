/// <summary>
/// Marks a character enemies cannot pick while any other target is available: invisible
/// characters are offered only when no visible ones are left (TargetUtils.FindEnemyTargetsPrioritized).
/// </summary>
public class InvisibilityModifier : Modifier
{
	public const string TypeID = "InvisibilityModifier";

	/// <summary>
	/// No fields of its own; its effect comes from its type.
	/// </summary>
	protected override string OnValidate()
	{
		return string.Empty;
	}
}
