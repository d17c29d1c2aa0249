/*
 * Maps battle proto ids to shard proto ids, read from a flat JSON object of string values. Setup
 * must run before ReloadData.
 */
using System.Collections.Generic;

public class BattleShardData : IStaticData
{
	private Dictionary<string, string> _battleShardDictionary;
	public BattleShardData(){}

	public void Setup()
	{
		_battleShardDictionary = new Dictionary<string, string>();
	}

	public void ReloadData( Json.Value jsonRoot )
	{
		_battleShardDictionary.Clear();
		jsonRoot.ForeachObject( (key, v) => {
			_battleShardDictionary[key] = v.AsString;
		}
		);
	}

	public void Teardown()
	{
		_battleShardDictionary.Clear();
		_battleShardDictionary = null;
	}

	public List<string> MemberNames()
	{
		var memberNames = new List<string>();
		foreach( string memberName in _battleShardDictionary.Keys )
		{
			memberNames.Add( memberName );
		}
		return memberNames;
	}

	/// <summary>
	/// Returns null for a battle with no mapping, since TryGetValue leaves the out value at its
	/// default.
	/// </summary>
	public string GetShardForBattle( string battleProtoID )
	{
		string shardProtoID = null;
		_battleShardDictionary.TryGetValue( battleProtoID, out shardProtoID );
		return shardProtoID;
	}
}
