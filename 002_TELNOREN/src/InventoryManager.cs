/*
 * Owns the player's shard, card, XP-item and gear-material inventories, registering itself as a
 * managed container with the app on construction and unregistering in Teardown. Load replaces each
 * inventory from a profile JSON object and then raises events. A card-count event fires only when
 * the total card count differs from the last seen value, and an inventory event fires on every
 * non-null load. The recipe checks compare required amounts against gear-material counts by id and
 * rank.
 */
using System;
using System.Collections.Generic;
using Json;

public class InventoryManager
{
	public const string ServerInventoryController   = "InventoryController";
	public const string InventoryLoadedEventName    = "InventoryChanged";
	public const int RECIPE_RANK                    = 1;

	Inventory _shardInventory;
	CardInventory _cardInventory;
	int _lastCardCount = 0;
	Inventory _xpItems;
	RankedInventory _gearMaterials;
	RalveRen _app;

	public InventoryManager(RalveRen app, Action<string> newShardSeenCallback)
	{
		_app = app;
		_shardInventory = new Inventory();
		_cardInventory = new CardInventory( newShardSeenCallback );
		_xpItems = new Inventory();
		_gearMaterials = new RankedInventory();
		_app.AddManagedContainer<InventoryManager>();
	}

	public Inventory ShardInventoryData
	{
		get { return _shardInventory; }
	}

	public CardInventory CardInventoryData
	{
		get { return _cardInventory; }
	}
	public Inventory XPItems
	{
		get { return _xpItems; }
	}
	public RankedInventory GearMaterials
	{
		get { return _gearMaterials; }
	}

	public void Teardown()
	{
		_shardInventory.Teardown();
		_cardInventory.Teardown();
		_xpItems.Teardown();
		_gearMaterials.Teardown();

		_shardInventory = null;

		_app.RemoveManagedContainer<InventoryManager>();
		_app = null;
	}

	/// <summary>
	/// A null value returns before any inventory changes or event fires.
	/// </summary>
	public void Load( Json.Value jsonValue )
	{
		if( jsonValue.IsNull )
		{
			return;
		}

		Json.Value shardValue = jsonValue[ "Shards" ];
		Json.Value cardValue = jsonValue[ "Cards" ];
		Json.Value xpItemValue = jsonValue[ "XPItems" ];
		Json.Value gearMaterialValue = jsonValue[ "GearMaterials" ];

		//
		//	Read out the shard inventory
		//
		_shardInventory.Items.Clear();
		shardValue.ForeachObject( ( k, v ) => {
			_shardInventory.Items.Add( k, v.AsInt );
		} );

		//
		//	Read out the card inventory
		//
		_cardInventory.Clear();
		cardValue.ForeachArray( ( i, v ) => {
			_cardInventory.AddCard( RewardCard.ConvertFromJson(v) );
		} );

		//
		//	Read out the XP item inventory
		//
		_xpItems.Items.Clear();
		xpItemValue.ForeachObject( ( k, v ) => {
			_xpItems.Items.Add( k, v.AsInt );
		} );

		// Gear materials get a newly built list, read from the ID, RK and NUM fields of each
		// entry.
		List<RankedInventory.Item> newGearMaterials = new List<RankedInventory.Item>();

		gearMaterialValue.ForeachArray((i, v) =>
				newGearMaterials.Add(new RankedInventory.Item(v["ID"].AsString, v["RK"].AsInt, v["NUM"].AsInt)));
		_gearMaterials.Items = newGearMaterials;

		int totalCardCount = _cardInventory.GetTotalCardCount();
		// _lastCardCount starts at 0, so the first load with any cards fires the count event and a
		// load with none does not.
		if (totalCardCount != _lastCardCount)
		{
			_lastCardCount = _cardInventory.GetTotalCardCount();
			_app.GetEventManager().TriggerEvent( new ObjectEvent( Profile.NumberOfCardsChangedEventName, (System.Object)totalCardCount ) );
		}
		_app.GetEventManager().TriggerEvent( new ObjectEvent( InventoryLoadedEventName, null ) );
	}

	public RewardCard PopCardOfType( RewardCard.CardRarity cardRarity)
	{
		return _cardInventory.PopCardOfType( cardRarity );
	}

	/// <summary>
	/// Stops at the first material short of its required amount, and an empty recipe returns true.
	/// Example: needing 5 of an item at rank 2 with 3 in stock returns false.
	/// </summary>
	public bool CanFulfillGearRecipe(string gearProtoId, int rank)
	{
		bool canFulfill = true;

		GearPrototype gear_proto = _app.GetProtoDB().GetPrototype<GearPrototype>(gearProtoId);
		GearRankData rank_data = gear_proto.GetGearRankData(rank);
		List<Reward> recipe_items = rank_data.RecipeList;

		for (int i = 0; i < recipe_items.Count && canFulfill; ++i)
		{
			Reward recipe_item = recipe_items[i];
			long requiredAmount = recipe_item.Amount;
			int inventory_amount = _gearMaterials.GetItemCountForRank(recipe_item.ID, recipe_item.Rank);
			canFulfill = canFulfill && (inventory_amount >= requiredAmount);
		}
		return canFulfill;
	}

	/// <summary>
	/// Same check as for gear recipes, but every cost is looked up at rank 0.
	/// </summary>
	public bool CanFulfillMoveUpgradeRecipe(List<MoveUpgradeCost> recipe)
	{
		bool can_fulfill = true;

		for (int i = 0; i < recipe.Count && can_fulfill; ++i)
		{
			MoveUpgradeCost recipe_item = recipe[i];
			long required_amount = recipe_item.Amount;
			int inventory_amount = _gearMaterials.GetItemCountForRank(recipe_item.Id, 0);

			can_fulfill = can_fulfill && (inventory_amount >= required_amount);
		}

		return can_fulfill;
	}
}
