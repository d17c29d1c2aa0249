/*
 * Data records for one upgrade step of a combat move. Attribute-tagged fields are matched by
 * hand-written Setup and ToJson methods that use the same keys. MoveUpgrade holds level, gear and
 * rank requirements plus two lists of id/amount costs. CanPerformMoveUpgrade finds how far the
 * character has already upgraded a move, takes the next entry from the common or ascension list,
 * and checks the requirements, the currency costs against the profile and the material costs
 * against the inventory. It only checks and changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

/// <summary>
/// An id/amount pair used for both currency and material costs. CanPerformMoveUpgrade turns
/// currency entries into Currency objects.
/// </summary>
public class MoveUpgradeCost
{
	[Json.Parsable("Id")]
	[CombatAbilityToolEditableField("Id", "")]
	private string _id;

	[Json.Parsable("Amount")]
	[CombatAbilityToolEditableField("Amount", "")]
	private int _amount;

	public MoveUpgradeCost()
	{
	}

	public string Id
	{
		get { return _id; }
		set { _id = value; }
	}

	public int Amount
	{
		get { return _amount; }
		set { _amount = value; }
	}

	public void Setup(Json.Value v)
	{
		_id = v["Id"].AsString;
		_amount = v["Amount"].AsInt;
	}

	/// <summary>
	/// ToJson writes the same keys that Setup reads, so FromJson(cost.ToJson()) gives back an equal
	/// id and amount.
	/// </summary>
	public Json.Builder ToJson()
	{
		Json.Builder json = new Json.Builder();
		json["Id"] = _id;
		json["Amount"] = _amount;
		return json;
	}

	public static MoveUpgradeCost FromJson(Json.Value v)
	{
		var m = new MoveUpgradeCost();
		m.Setup(v);
		return m;
	}
}

public class MoveUpgrade {

	[Json.Parsable("MoveName")]
	[CombatAbilityToolEditableField("Move Name", "")]
	[CombatAbilityToolLocalizationField]
	private string _moveName;

	[Json.Parsable("MoveDescription")]
	[CombatAbilityToolEditableField("Move Description", "")]
	[CombatAbilityToolLocalizationField]
	private string _moveDescription;

	[Json.Parsable("UpgradeDescription")]
	[CombatAbilityToolEditableField("Upgrade Description", "")]
	[CombatAbilityToolLocalizationField]
	private string _upgradeDescription;

	[Json.Parsable("LevelReq")]
	[CombatAbilityToolEditableField("Level Req", "")]
	private int _levelReq;

	[Json.Parsable("GearReq")]
	[CombatAbilityToolEditableField("Gear Req", "")]
	private int _gearReq;

	[Json.Parsable("RankReq")]
	[CombatAbilityToolEditableField("Rank Req", "")]
	private int _rankReq;

	[Json.Parsable("AscendedPointsCost")]
	[CombatAbilityToolEditableField("Ascended Points Cost", "")]
	private int _ascendedPointsCost;

	[Json.Parsable("CurrencyCosts")]
	[CombatAbilityToolEditableField("Currency Costs", "Currency Cost")]
	private List<MoveUpgradeCost> _currencyCosts = new List<MoveUpgradeCost>();

	[Json.Parsable("MaterialCosts")]
	[CombatAbilityToolEditableField("Material Costs", "Material Cost")]
	private List<MoveUpgradeCost> _materialCosts = new List<MoveUpgradeCost>();


	public MoveUpgrade()
	{
	}

	public string MoveName
	{
		get { return _moveName; }
		set { _moveName = value; }
	}

	public string MoveDescription
	{
		get { return _moveDescription; }
		set { _moveDescription = value; }
	}

	public string UpgradeDescription
	{
		get { return _upgradeDescription; }
		set { _upgradeDescription = value; }
	}

	public int LevelReq
	{
		get { return _levelReq; }
		set { _levelReq = value; }
	}

	public int GearReq
	{
		get { return _gearReq; }
		set { _gearReq = value; }
	}

	public int RankReq
	{
		get { return _rankReq; }
		set { _rankReq = value; }
	}

	/// <summary>
	/// Unlike the requirement properties, this has no setter. In the shown code it changes only
	/// through Setup.
	/// </summary>
	public int AscendedPointsCost
	{
		get { return _ascendedPointsCost; }
	}

	/// <summary>
	/// This returns the live list, so anything a caller adds or removes changes this upgrade.
	/// </summary>
	public List<MoveUpgradeCost> CurrencyCosts
	{
		get { return _currencyCosts; }
	}

	public List<MoveUpgradeCost> MaterialCosts
	{
		get { return _materialCosts; }
	}

	public void Setup(Json.Value v)
	{
		_moveName = v["MoveName"].AsString;
		_moveDescription = v["MoveDescription"].AsString;
		_upgradeDescription = v["UpgradeDescription"].AsString;
		_levelReq = v["LevelReq"].AsInt;
		_gearReq = v["GearReq"].AsInt;
		_rankReq = v["RankReq"].AsInt;
		_ascendedPointsCost = v["AscendedPointsCost"].AsInt;

		// Clearing first stops a second Setup call from appending duplicate costs.
		_currencyCosts.Clear();
		var currencyValues = v["CurrencyCosts"];
		currencyValues.ForeachArray((i, c) => { _currencyCosts.Add(MoveUpgradeCost.FromJson(c)); });

		_materialCosts.Clear();
		var materialValues = v["MaterialCosts"];
		materialValues.ForeachArray((i, c) => { _materialCosts.Add(MoveUpgradeCost.FromJson(c)); });
	}

	public Json.Builder ToJson()
	{
		Json.Builder json = new Json.Builder();
		json["MoveName"] = _moveName;
		json["MoveDescription"] = _moveDescription;
		json["UpgradeDescription"] = _upgradeDescription;
		json["LevelReq"] = _levelReq;
		json["GearReq"] = _gearReq;
		json["RankReq"] = _rankReq;
		json["AscendedPointsCost"] = _ascendedPointsCost;

		// Each cost is written at its list index, so Setup's ForeachArray reads the costs back in
		// the same order.
		for(int i = 0; i < _currencyCosts.Count; ++i)
		{
			var costJson = _currencyCosts[i];
			json["CurrencyCosts"][i] = costJson.ToJson();
		}

		for(int i = 0; i < _materialCosts.Count; ++i)
		{
			var costJson = _materialCosts[i];
			json["MaterialCosts"][i] = costJson.ToJson();
		}

		return json;
	}

	public static MoveUpgrade FromJson(Json.Value v)
	{
		var m = new MoveUpgrade();
		m.Setup(v);
		return m;
	}

	public bool CanPerformMoveUpgrade(CharacterInstance character, MoveModel move, bool isAscension, Profile profile, InventoryManager inventory)
	{
//Find how many times the move has been upgraded
//Look at the next upgrade that this will apply to
int curDepth = 1;
// A move that was never upgraded has no entry, so curDepth stays 1 and the first upgrade in the
// list is the one checked.
CharacterInstance.MoveUpgradeInfo existingUpgrade = character.MoveUpgrades.Find(info => info.MoveId == move.Id);

if(existingUpgrade != null)
{
	// The stored level is the number already applied, so the next step is one past it. For
	// example, a CommonLevel of 2 gives curDepth 3 and checks upgrades[2].
	curDepth = isAscension ? existingUpgrade.AscensionLevel : existingUpgrade.CommonLevel;
	curDepth++;
}

var upgrades = (isAscension ? move.AscensionUpgrades : move.CommonUpgrades);
// When every step is already applied, curDepth exceeds the list length and the upgrade is refused.
if(curDepth > upgrades.Count)
{
	return false;
}

var upgrade = upgrades[curDepth - 1];

// All three requirements must be met, and a value equal to the requirement passes.
if(character.Level < upgrade.LevelReq || character.Rank < upgrade.RankReq || character.GearLevel < upgrade.GearReq)
	return false;

// All currency costs are gathered into one list, so CanAfford checks them together.
var currencies = new List<Currency>();
for(int i = 0; i < upgrade.CurrencyCosts.Count; ++i)
{
	var cost = upgrade.CurrencyCosts[i];
	var currency = new Currency(cost.Id, cost.Amount);
	currencies.Add(currency);
}

if(!profile.CanAfford(currencies))
	return false;

// Materials are checked last. Nothing is deducted here.
if(!inventory.CanFulfillMoveUpgradeRecipe(upgrade.MaterialCosts))
	return false;

return true;

	}
}
