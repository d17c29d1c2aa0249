/*
 * Marks a field with an optional pattern that turns a move id into a value.
 */
using System;
using Json;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class CombatAbilityToolDefaultToMoveId : Attribute
{
	public string Pattern { get; private set; }

	public CombatAbilityToolDefaultToMoveId() { }
    public CombatAbilityToolDefaultToMoveId(string pattern) { Pattern = pattern; }

	/// <summary>
	/// With no pattern, the move id itself comes back; otherwise each "&lt;MoveId&gt;" is replaced,
	/// so "fx_&lt;MoveId&gt;" with "punch" gives "fx_punch".
	/// </summary>
	public string GetValue(string moveId)
	{
		string retval = moveId;
		if (!string.IsNullOrEmpty(Pattern))
		{
			retval = Pattern.Replace("<MoveId>", moveId);
		}

		return retval;
	}
}
