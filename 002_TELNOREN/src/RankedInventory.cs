using System.Collections.Generic;

/// <summary>
/// Inventory of items that come in ranks, such as gear materials: each entry is an item id, a rank
/// and how many the player owns of that id at that rank.
/// </summary>
public class RankedInventory
{
	public class Item
	{
		public string ID { get; private set; }
		public int Rank { get; private set; }
		public int Count { get; private set; }

		public Item(string id, int rank, int count)
		{
			ID = id;
			Rank = rank;
			Count = count;
		}
	}

	private List<Item> _items;

	public RankedInventory()
	{
		_items = new List<Item>();
	}

	/// <summary>
	/// Replaced as a whole on each inventory load.
	/// </summary>
	public List<Item> Items
	{
		get { return _items; }
		set { _items = value ?? new List<Item>(); }
	}

	/// <summary>
	/// How many of the item the player owns at exactly that rank; entries for the same id and rank
	/// add up, and other ranks do not count. 0 when none.
	/// </summary>
	public int GetItemCountForRank(string id, int rank)
	{
		int count = 0;
		for (int i = 0; i < _items.Count; ++i)
		{
			Item item = _items[i];
			if (item.Rank == rank && item.ID == id)
			{
				count += item.Count;
			}
		}
		return count;
	}

	public void Teardown()
	{
		_items.Clear();
	}
}
