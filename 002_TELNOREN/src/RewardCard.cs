using System;
using Json;

/// <summary>
/// An unopened reward card in the player's inventory: its rarity and, if it holds one, the shard
/// it unlocks. Read from the "Cards" list of the inventory data as {"Rarity": name, "Shard": id}.
/// </summary>
public class RewardCard
{
	public enum CardRarity
	{
		Common,
		Uncommon,
		Rare,
		Epic,
		Legendary
	}

	private CardRarity _rarity;
	private string _shard;

	public RewardCard(CardRarity rarity, string shard)
	{
		_rarity = rarity;
		_shard = shard;
	}

	#region Properties

	public CardRarity Rarity { get { return _rarity; } }

	/// <summary>
	/// Shard prototype id, or null/empty for a card without a shard.
	/// </summary>
	public string Shard { get { return _shard; } }

	#endregion Properties

	/// <summary>
	/// A missing or unknown rarity name reads as Common; the name is matched without regard to case.
	/// </summary>
	public static RewardCard ConvertFromJson(Json.Value data)
	{
		CardRarity rarity = CardRarity.Common;
		string rarityName = data["Rarity"].AsString;
		if (!string.IsNullOrEmpty(rarityName))
		{
			CardRarity parsed;
			if (Enum.TryParse<CardRarity>(rarityName, true, out parsed) && Enum.IsDefined(typeof(CardRarity), parsed))
			{
				rarity = parsed;
			}
		}

		return new RewardCard(rarity, data["Shard"].AsString);
	}
}
