/*
 * Holds a table of gear levels read from a JSON array, each row giving a level requirement, a rank
 * requirement and an upgrade cost by position. Setup creates the list and must run before
 * ReloadData or any lookup; Teardown drops it. Gear levels are 1-based: level n reads row n-1, and
 * the row count is the maximum level.
 */
using System.Collections.Generic;

public class GearLevelData : IStaticData
{
	public class GearLevel
	{
		//////////////////////////////////////////////////////////////////////////
		// Members
		//////////////////////////////////////////////////////////////////////////
		private int _levelReq;
		private int _rankReq;
		private int _upgradeCost;

		//////////////////////////////////////////////////////////////////////////
		// Constructor/Destructor
		//////////////////////////////////////////////////////////////////////////
		public GearLevel(Json.Value json)
		{
			Load(json);
		}

		//////////////////////////////////////////////////////////////////////////
		// Properties
		//////////////////////////////////////////////////////////////////////////
		public int LevelReq
		{
			get
			{
				return _levelReq;
			}
		}

		public int RankReq
		{
			get
			{
				return _rankReq;
			}
		}

		public int UpgradeCost
		{
			get
			{
				return _upgradeCost;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Methods
		//////////////////////////////////////////////////////////////////////////
		public void Load(Json.Value json)
		{
			// Rows are positional arrays, so the data must list level requirement, rank
			// requirement and upgrade cost in this order.
			_levelReq = json[0].AsInt;
			_rankReq = json[1].AsInt;
			_upgradeCost = json[2].AsInt;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Members
	//////////////////////////////////////////////////////////////////////////
	List<GearLevel> _gearLevelList;

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public void Setup()
	{
		_gearLevelList = new List<GearLevel>();
	}

	public void Teardown()
	{
		_gearLevelList = null;
	}

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public GearLevelData.GearLevel GetGearLevel(int level)
	{
		GearLevelData.GearLevel gearLevel = null;
		
		// Levels out of range, including 0 and negatives, return null; with five rows, level 5
		// reads index 4 and level 6 gives null.
		if (level > 0 && level <= _gearLevelList.Count)
		{
			gearLevel = _gearLevelList[level - 1];
		}
		
		return gearLevel;
	}

	public void ReloadData(Json.Value jsonRoot)
	{
		// Clearing first makes a reload replace the table instead of appending to it.
		_gearLevelList.Clear();
		
		jsonRoot.ForeachArray(
			delegate(int i, Json.Value v)
			{
				_gearLevelList.Add(new GearLevelData.GearLevel(v));
			});
	}

	public int GetUpgradeCost(int gearLevel)
	{
		int upgradeCost = 0;
		
		// An out-of-range level returns a cost of 0, so a caller sees the same value for a missing
		// row and for a row whose cost is 0.
		if (gearLevel > 0 && gearLevel <= _gearLevelList.Count)
		{
			upgradeCost = _gearLevelList[gearLevel - 1].UpgradeCost;
		}
		
		return upgradeCost;
	}

	public int GetGearMaxLevel()
	{
		return _gearLevelList.Count;
	}

	public int GetCharacterLevelReq(int gearLevel)
	{
		// These two lookups expect a level from 1 to GetGearMaxLevel() and read index gearLevel -
		// 1 directly.
		return _gearLevelList[gearLevel-1].LevelReq;
	}

	public int GetCharacterRankReq(int gearLevel)
	{
		return _gearLevelList[gearLevel-1].RankReq;
	}
}
