using System;
using System.Collections.Generic;

/// <summary>
/// One thing a player is granted: its Type ("Currency", "Shard", "Material", "XPItem", "Hero"), the
/// ID of what is granted (for a currency its prototype id, e.g. Currency.TempusProto), the Amount
/// and, for ranked items such as gear materials, the Rank.
/// </summary>
public class Reward
{
	#region Properties

	public string ID { get; set; }

	public string Type { get; set; }

	public long Amount { get; set; }

	public int Rank { get; set; }

	#endregion Properties

	#region Ordering

	/// <summary>
	/// Reward types an item icon can be built for, in display order.
	/// </summary>
	private static readonly List<string> _validRewardTypes = new List<string>
	{
		"Currency", "Hero", "Shard", "Material", "XPItem"
	};

	/// <summary>
	/// True for the reward types that an item icon can show.
	/// </summary>
	public static bool IsValidRewardType(string type)
	{
		return type != null && _validRewardTypes.Contains(type);
	}

	/// <summary>
	/// Sort order for reward lists: currencies first, then heroes, shards, materials and XP items,
	/// then unknown types; within a type the higher rank, then the larger amount comes first, and
	/// the ID breaks ties so the order is stable.
	/// </summary>
	public static int Compare(Reward a, Reward b)
	{
		if (ReferenceEquals(a, b))
		{
			return 0;
		}
		if (a == null)
		{
			return 1;
		}
		if (b == null)
		{
			return -1;
		}

		int result = TypeOrder(a.Type).CompareTo(TypeOrder(b.Type));
		if (result == 0)
		{
			result = string.CompareOrdinal(a.Type, b.Type);
		}
		if (result == 0)
		{
			result = b.Rank.CompareTo(a.Rank);
		}
		if (result == 0)
		{
			result = b.Amount.CompareTo(a.Amount);
		}
		if (result == 0)
		{
			result = string.CompareOrdinal(a.ID, b.ID);
		}
		return result;
	}

	private static int TypeOrder(string type)
	{
		int index = type == null ? -1 : _validRewardTypes.IndexOf(type);
		return index < 0 ? _validRewardTypes.Count : index;
	}

	#endregion Ordering

	public override string ToString()
	{
		return Type + ":" + ID + " x" + Amount + (Rank > 0 ? " rank " + Rank : string.Empty);
	}
}
