/*
 * Maps each battle proto id to a list of refresh costs, one per attempt, and turns the cost for a
 * given attempt into a CostManager.Cost. GetRefreshCost takes the attempt's entry and looks up its
 * currency prototype to get the currency type name. It then builds a one-member JSON object of
 * type to amount and passes it to Cost.Init. Setup must run before ReloadData.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleRefreshCostData : IStaticData 
{
	public class BattleRefreshCost
	{
		public string CurrencyId
		{
			get
			{
				return currencyId;
			}
		}
		
		public int CurrencyValue
		{
			get
			{
				return currencyValue;
			}
		}
		
		public static BattleRefreshCost FromJson( Json.Value json )
		{
			return new BattleRefreshCost {
				currencyId = json["CurrencyId"].AsString,
				currencyValue = json["CurrencyValue"].AsInt
			};
		}
		
		protected string currencyId;
		protected int currencyValue;
	}
	
	private Dictionary<string, List<BattleRefreshCost>> _battleCooldownCostDictionary;
	public BattleRefreshCostData(){}
	
	public void Setup()
	{
		_battleCooldownCostDictionary = new Dictionary<string, List<BattleRefreshCost>>();
	}

	public void Teardown()
	{
		_battleCooldownCostDictionary = null;
	}

	public List<string> MemberNames()
	{
		var memberNames = new List<string>();
		foreach( string memberName in _battleCooldownCostDictionary.Keys )
		{
			memberNames.Add( memberName );
		}
		return memberNames;
	}

	public void ReloadData( Json.Value jsonRoot )
	{
		_battleCooldownCostDictionary.Clear();
		var keys = new List<string>( jsonRoot.MemberNames );
		foreach( string key in keys )
		{
			List<BattleRefreshCost> battleRefreshCosts = new List<BattleRefreshCost>();
			jsonRoot[key].ForeachArray( (i, v) => {
				var entry = BattleRefreshCost.FromJson( v );
				battleRefreshCosts.Add (entry);
			}
			);
			// The list is stored whole once its array is read, so an empty array stores an empty
			// list.
			_battleCooldownCostDictionary[key] = battleRefreshCosts;
		}
	}
	
	public CostManager.Cost GetRefreshCost( ProtoDBManager protoDb, string battleProtoId, int refreshAttempt )
	{
		var cost = new CostManager.Cost();

		// An attempt below 1, or a battle with no entry, logs an error and returns a free cost
		// instead of throwing.
		if( !_battleCooldownCostDictionary.ContainsKey(battleProtoId) || refreshAttempt < 1)
		{
			if(refreshAttempt < 1)
			{
				LoggingManager.LogError("BattleRefreshCostData: Refresh attempt must be greater than zero. Value: " + refreshAttempt);
			}
			else
			{
				LoggingManager.LogError("BattleRefreshCostData: No refresh cost information found for battle " + battleProtoId);
			}
			cost.MakeFree();
		}
		else
		{
		
			List<BattleRefreshCost> battleRefreshCosts = _battleCooldownCostDictionary[battleProtoId];
			
			//Convert to 0 based index for list
			int index = refreshAttempt - 1;
			
			//If index is greater than the size of the list, use the last item
			index = Mathf.Clamp(index,0,battleRefreshCosts.Count - 1);
			
			// Example: with three costs, attempt 5 gives index 4, which is clamped to 2, so the
			// third cost is used. Every attempt past the end of the list pays the last price.
			BattleRefreshCost battleRefreshCost = battleRefreshCosts[index];
			string currencyId = battleRefreshCost.CurrencyId;
			int currencyValue = battleRefreshCost.CurrencyValue;

			// The cost is keyed by the prototype's TypeName, not by the currency id stored in the
			// data.
			CurrencyPrototype currencyProto = protoDb.GetPrototype<CurrencyPrototype>(currencyId);
			string currencyType = currencyProto.TypeName;
			Json.Value jvalue = Json.Factory.CreateObject();
			jvalue[currencyType] = Json.Factory.CreateInt(currencyValue);
			cost.Init(jvalue);
		}
		
		return cost;
	}
}
