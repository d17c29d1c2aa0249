using System.Collections.Generic;

/// <summary>
/// List helpers the game calls as extension methods.
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Appends the value until the list holds count items, and returns the same list; a list that
	/// is already that long is left as it is.
	/// </summary>
	public static List<T> PadList<T>(this List<T> list, T value, int count)
	{
		while (list.Count < count)
		{
			list.Add(value);
		}
		return list;
	}
}
