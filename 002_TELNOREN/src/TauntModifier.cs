/// <summary>
/// Marks a character that enemies must target: while any living enemy carries it, single-target
/// attacks can only pick the taunting characters (TargetUtils.FindEnemyTargetsPrioritized).
/// </summary>
public class TauntModifier : Modifier
{
	public const string TypeID = "TauntModifier";

	/// <summary>
	/// No fields of its own; its effect comes from its type.
	/// </summary>
	protected override string OnValidate()
	{
		return string.Empty;
	}
}
