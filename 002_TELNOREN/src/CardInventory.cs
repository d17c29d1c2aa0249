/*
 * Sorts reward cards into per-rarity queues and keeps a running total of all cards held. AddCard
 * appends to the queue for the card's rarity, creating it on first use, and PopCardOfType takes
 * cards from the front, so cards of one rarity come out in the order they were added. The
 * constructor's callback hears about cards that carry a shard.
 */
using System;
using System.Collections.Generic;

public class CardInventory
{
	private Dictionary<RewardCard.CardRarity, List<RewardCard>> _itemLists;

	private int _cardCount;

	private Action<string> _onNewShardSeen;

	public CardInventory(Action<string> onNewShardSeen)
	{
		_itemLists = new Dictionary<RewardCard.CardRarity, List<RewardCard>>();
		_cardCount = 0;
		_onNewShardSeen = onNewShardSeen;
	}

	public static RewardCard.CardRarity[] GetAllCardRarityTypes()
	{
		// Returns a new array on each call, listing the five rarities in the order shown.
		return new RewardCard.CardRarity[5]
		{
			RewardCard.CardRarity.Common,
			RewardCard.CardRarity.Uncommon,
			RewardCard.CardRarity.Rare,
			RewardCard.CardRarity.Epic,
			RewardCard.CardRarity.Legendary
		};
	}

	public static string CardPrefabFromRarity(RewardCard.CardRarity rarity)
	{
		switch (rarity)
		{
		case RewardCard.CardRarity.Epic:
			return Files.prefabCardRarity3;
		case RewardCard.CardRarity.Legendary:
			return Files.prefabCardRarity4;
		case RewardCard.CardRarity.Rare:
			return Files.prefabCardRarity2;
		case RewardCard.CardRarity.Uncommon:
			return Files.prefabCardRarity1;
		// Common, and any value not listed above, falls to prefabCardRarity0.
		default:
			return Files.prefabCardRarity0;
		}
	}

	public void Teardown()
	{
		Clear();
		_onNewShardSeen = null;
	}

	public void Clear()
	{
		_itemLists.Clear();
		_cardCount = 0;
	}

	public void AddCard(RewardCard rewardCard)
	{
		if (!_itemLists.ContainsKey(rewardCard.Rarity))
		{
			_itemLists.Add(rewardCard.Rarity, new List<RewardCard>());
		}
		_itemLists[rewardCard.Rarity].Add(rewardCard);
		_cardCount++;
		// Fires for each added card with a non-empty Shard; a null callback, as after Teardown, is
		// skipped.
		if (_onNewShardSeen != null && !string.IsNullOrEmpty(rewardCard.Shard))
		{
			_onNewShardSeen(rewardCard.Shard);
		}
	}

	public int GetTotalCardCount()
	{
		return _cardCount;
	}

	public int GetCardTypeCount(RewardCard.CardRarity rarity)
	{
		if (_itemLists.ContainsKey(rarity))
		{
			return _itemLists[rarity].Count;
		}
		return 0;
	}

	public RewardCard PopCardOfType(RewardCard.CardRarity rarity)
	{
		int cardTypeCount = GetCardTypeCount(rarity);
		if (cardTypeCount > 0)
		{
			List<RewardCard> list = _itemLists[rarity];
			RewardCard result = list[0];
			// Removing index 0 hands out the oldest card of that rarity first; an unseen or empty
			// rarity returns null.
			list.RemoveAt(0);
			_cardCount--;
			return result;
		}
		return null;
	}
}
