/*
 * Loads, for each item proto id, a list of find entries saying where the item can be obtained.
 * These cover battles with campaign, map, node and drop percentage, store loot tables with a
 * percentage, and mission proto ids. ReloadData appends one entry per array element, so list
 * position is the rank. GetFindDataEntry maps a rank to an index through GetIndexFromRank and
 * hands back a copy. Each data class can also write itself back to JSON under the same member
 * names it reads. Setup must run before ReloadData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data for all item prototypes to enable the Find tab in the Item Details Screen
/// </summary>
public class FindDataTable : IStaticData 
{
	#region class definitions

    /// <summary>
    /// Data Class to hold the data for a battle that the player can acquire this item in
    /// </summary>
    public class BattleData
    {
        public BattleData() { }
        public string ProtoID { get; set; }
        public string Campaign { get; set; }
        public string Map { get; set; }
        public string Node { get; set; }
        public float Percentage { get; set; }

        /// <summary>
        /// Inverse of ConvertToJSON below: both use the same five member names, so a value written
        /// by one reads back through the other.
        /// </summary>
        public static BattleData ConvertFromJSON(Json.Value data)
        {
            BattleData value = new BattleData()
            {
                ProtoID = data["ProtoID"].AsString,
                Campaign = data["Campaign"].AsString,
                Map = data["Map"].AsString,
                Node = data["Node"].AsString,
                Percentage = data["Percentage"].AsFloat
            };
            return value;
        }

        public static Json.Value ConvertToJSON(BattleData battleData)
        {
            Json.Value result = Json.Factory.CreateObject();
            result["ProtoID"]       = Json.Factory.CreateString(battleData.ProtoID);
            result["Campaign"]      = Json.Factory.CreateString(battleData.Campaign);
            result["Map"]           = Json.Factory.CreateString(battleData.Map);
            result["Node"]          = Json.Factory.CreateString(battleData.Node);
            result["Percentage"]    = Json.Factory.CreateFloat(battleData.Percentage);
            return result;
        }
    }

    /// <summary>
    /// Data Class to hold the data for the store that the player can acquire an item in
    /// </summary>
    public class StoreData
    {
        public StoreData() { }
        public string LoottableID { get; set; }
        public float Percentage { get; set; }

        /// <summary>
        /// Reads the same two member names that ConvertToJSON writes.
        /// </summary>
        public static StoreData ConvertFromJSON(Json.Value data)
        {
            StoreData value = new StoreData()
            {
                LoottableID = data["LoottableID"].AsString,
                Percentage = data["Percentage"].AsFloat
            };
            return value;
        }

        public static Json.Value ConvertToJSON(StoreData store)
        {
            Json.Value result = Json.Factory.CreateObject();
            result["LoottableID"] = Json.Factory.CreateString(store.LoottableID);
            result["Percentage"] = Json.Factory.CreateFloat(store.Percentage);
            return result;
        }
    }

    /// <summary>
    /// Data Class to hold the data for all location the user may acquire the item
    /// </summary>
    public class FindDataEntry
    {
        public FindDataEntry() { }
        /// <summary>
        /// Copies each list into a new one but keeps the same BattleData and StoreData objects, so
        /// changing an element of the copy changes the stored one. The source must have all three
        /// lists set, as ConvertFromJSON and CreateDataEntry do, since the parameterless
        /// constructor leaves them null.
        /// </summary>
        public FindDataEntry(FindDataEntry copy)
        {
            _battleDataList = new List<BattleData>(copy.BattleDataList);
            _storeOfferIDs = new List<StoreData>(copy.StoreOfferIDs);
            _missionProtoIDs = new List<string>(copy.MissionProtoIDs);
        }

        private List<BattleData> _battleDataList;
        public List<BattleData> BattleDataList
        {
            get { return _battleDataList; }
            // The setters ignore the value, so these lists can only be filled through the static
            // builders and otherwise only changed in place.
            set {}
        }


        private List<StoreData> _storeOfferIDs;
        public List<StoreData> StoreOfferIDs
        {
            get { return _storeOfferIDs; }
            set {}
        }


        private List<String> _missionProtoIDs;
        public List<string> MissionProtoIDs
        {
            get { return _missionProtoIDs; }
            set {}
        }

    	/// <summary>
    	/// Store offers are read from the StoreOfferProtoIDs member, which ConvertToJSON also
    	/// writes, so a round trip keeps them.
    	/// </summary>
    	public static FindDataEntry ConvertFromJSON(Json.Value findDataJson)
    	{
    		var entry = new FindDataEntry();

    		entry._battleDataList = new List<BattleData>();
    		findDataJson["BattleDataList"].ForeachArray((i, v) =>
    		{
    		    entry._battleDataList.Add(BattleData.ConvertFromJSON(v));
    		});


    		entry._missionProtoIDs = new List<String>();
    		findDataJson["MissionProtoIDs"].ForeachArray((i, v) =>
    		{
    		    entry._missionProtoIDs.Add(v.AsString);
    		});

    		entry._storeOfferIDs = new List<StoreData>();
    		findDataJson["StoreOfferProtoIDs"].ForeachArray((i, v) =>
    		{
    		    entry._storeOfferIDs.Add(StoreData.ConvertFromJSON(v));
    		});
            
    		return entry;
    	}

        public static Json.Value ConvertToJSON(FindDataEntry entry)
        {
            Json.Value result = Json.Factory.CreateObject();
            result["BattleDataList"]        = Json.Builder.Build<BattleData>(entry._battleDataList, BattleData.ConvertToJSON);
            result["StoreOfferProtoIDs"]    = Json.Builder.Build<StoreData>(entry._storeOfferIDs, StoreData.ConvertToJSON);
            result["MissionProtoIDs"]       = Json.Builder.Build<String>(entry._missionProtoIDs, Json.Factory.CreateString);
            return result;
        }

        /// <summary>
        /// Gives an entry with three empty lists, ready for ConvertToJSON or the copy constructor.
        /// </summary>
        public static FindDataEntry CreateDataEntry()
        {
            return new FindDataEntry() { _battleDataList = new List<BattleData>(),
                                         _missionProtoIDs = new List<string>(), 
                                         _storeOfferIDs = new List<StoreData>() };
        }
    }
    
    #endregion //class definitions

    public FindDataTable() { }

    private Dictionary<string, List<FindDataEntry>> _itemProtoIDToDataEntryDict;

	public void Setup()
	{
	    _itemProtoIDToDataEntryDict = new Dictionary<string, List<FindDataEntry>>();
	}

    public void ReloadData( Json.Value jsonRoot )
    {
        _itemProtoIDToDataEntryDict.Clear();

        jsonRoot.ForeachObject( ( name, json ) => 
        {
            // An item's list is created on its first element, so an item whose array is empty gets
            // no key and reports a max rank of 0.
            json.ForeachArray( (i,v) => 
            {
                List<FindDataEntry> itemEntryList = null;
                if (!_itemProtoIDToDataEntryDict.TryGetValue(name, out itemEntryList))
                {
                    itemEntryList = new List<FindDataEntry>();
                    _itemProtoIDToDataEntryDict.Add(name, itemEntryList);
                }

                // Appending keeps file order, which is what makes position n the entry for rank n.
                itemEntryList.Add(FindDataEntry.ConvertFromJSON(v));
            });
        });
	}

	public void Teardown()
	{
	    // After Teardown the table is null, so Setup must run again before any other call.
	    _itemProtoIDToDataEntryDict.Clear();
	    _itemProtoIDToDataEntryDict = null;
	}

    public List<string> MemberNames()
    {
        var memberNames = new List<string>();
        foreach (string memberName in _itemProtoIDToDataEntryDict.Keys)
        {
            memberNames.Add(memberName);
        }
        return memberNames;
    }


	/// <summary>
	/// Get the maximum rank for a specific itemProtoID
	/// </summary>
	/// <returns>
	/// The max rank for item.
	/// </returns>
	/// <param name='itemProtoID'>
	/// Item proto I.
	/// </param>
	public int GetMaxRankForItem(string itemProtoID)
	{
		// Because ranks are used directly as indexes, the valid ranks for an item run from 0 to
		// this count minus 1.
		int maxRank = 0;
		List<FindDataEntry> itemEntryList = null;

		if (_itemProtoIDToDataEntryDict.TryGetValue(itemProtoID, out itemEntryList))
			maxRank = itemEntryList.Count;
		
		return maxRank;
	}

	/// <summary>
	/// Returns a Copy of the FindDataEntry for a specific itemProtoID at a specific rank
	/// </summary>
	/// <returns>
	/// The FindDataEntry copy for a specified item rank.
	/// </returns>
	/// <param name='itemProtoID'>
	/// Item proto I.
	/// </param>
	/// <param name='rank'>
	/// Rank.
	/// </param>
    public FindDataEntry GetFindDataEntry(string itemProtoID, int rank)
    {
        FindDataEntry result = null;
        List<FindDataEntry> itemEntryList = null;

        if (_itemProtoIDToDataEntryDict.TryGetValue(itemProtoID, out itemEntryList))
        {
            // Example: for an item with three entries, rank 2 gives a copy of the third entry,
            // while rank 3 or -1 gives null.
            int ix = GetIndexFromRank(rank);
            if(ix >= 0 && ix < itemEntryList.Count)
			{
				// Returns a copy so callers can add to or remove from its lists without changing
				// the table.
				result = new FindDataEntry(itemEntryList[ix]);
			}
		}

		return result;
	}

	public static int GetIndexFromRank(int rank)
	{
		// Ranks map to indexes one to one, so rank 0 is the first entry.
		return rank ;
    }
}
