/*
 * Holds two level tables read from one JSON object. Each player level row gives a hero level cap,
 * soft and hard energy for PvE and PvP, total experience and experience to level. Each hero level
 * row gives total experience and experience to level. Setup creates both lists and must run before
 * ReloadData or any lookup; Teardown drops them. Both tables are 1-based: level n reads row n-1,
 * the minimum is fixed at 1 and the maximum is the row count.
 */
using System.Collections.Generic;

public class HeroLevelCostData : IStaticData
{
	public class PlayerLevel
	{
		//////////////////////////////////////////////////////////////////////////
		// Members
		//////////////////////////////////////////////////////////////////////////
		private int	_maxHeroLevel;
		private long _pvEEnergySoft;
		private long _pvEEnergyHard;
		private long _pvPEnergySoft;
		private long _pvPEnergyHard;
		private long _playerTotalXP;
		private long _playerXPtoLevel;
		
		//////////////////////////////////////////////////////////////////////////
		// Constructor/Destructor
		//////////////////////////////////////////////////////////////////////////
		public PlayerLevel(Json.Value json)
		{
			Load(json);
		}

		//////////////////////////////////////////////////////////////////////////
		// Properties
		//////////////////////////////////////////////////////////////////////////
		public int MaxHeroLevel
		{
			get
			{
				return _maxHeroLevel;
			}
		}
		public long PvEEnergySoft
		{
			get
			{
				return _pvEEnergySoft;
			}
		}
		public long PvEEnergyHard
		{
			get
			{
				return _pvEEnergyHard;
			}
		}
		public long PvPEnergySoft
		{
			get
			{
				return _pvPEnergySoft;
			}
		}
		public long PvPEnergyHard
		{
			get
			{
				return _pvPEnergyHard;
			}
		}
		public long PlayerTotalXP
		{
			get
			{
				return _playerTotalXP;
			}
		}
		public long PlayerXPtoLevel
		{
			get
			{
				return _playerXPtoLevel;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Methods
		//////////////////////////////////////////////////////////////////////////
		public void Load(Json.Value json)
		{
			// Each row is a positional array, and its seven columns must come in this order or
			// values land in the wrong fields.
			_maxHeroLevel = json[0].AsInt;
			_pvEEnergySoft = json[1].AsLong;
			_pvEEnergyHard = json[2].AsLong;
			_pvPEnergySoft = json[3].AsLong;
			_pvPEnergyHard = json[4].AsLong;
			_playerTotalXP = json[5].AsLong;
			_playerXPtoLevel = json[6].AsLong;
		}
	}

	public class HeroLevel
	{
		//////////////////////////////////////////////////////////////////////////
		// Members
		//////////////////////////////////////////////////////////////////////////
		private long _heroTotalXP;
		private long _heroXPtoLevel;

		//////////////////////////////////////////////////////////////////////////
		// Constructor/Destructor
		//////////////////////////////////////////////////////////////////////////
		public HeroLevel(Json.Value json)
		{
			Load(json);
		}

		//////////////////////////////////////////////////////////////////////////
		// Properties
		//////////////////////////////////////////////////////////////////////////
		public long HeroTotalXP
		{
			get
			{
				return _heroTotalXP;
			}
		}
		public long HeroXPtoLevel
		{
			get
			{
				return _heroXPtoLevel;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// Methods
		//////////////////////////////////////////////////////////////////////////
		public void Load(Json.Value json)
		{
			// Hero rows have two columns: total experience first, experience to level second.
			_heroTotalXP = json[0].AsLong;
			_heroXPtoLevel = json[1].AsLong;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Members
	//////////////////////////////////////////////////////////////////////////
	List<PlayerLevel> _playerLevel;
	List<HeroLevel> _heroLevel;

	//////////////////////////////////////////////////////////////////////////
	// Properties
	//////////////////////////////////////////////////////////////////////////
	public List<PlayerLevel> PlayerLevels
	{
		// This returns the live list, so changes a caller makes show up in every later lookup.
		get
		{
			return _playerLevel;
		}
	}
	
	public List<HeroLevel> HeroLevels
	{
		get
		{
			return _heroLevel;
		}
	}

	public int PlayerMinLivel
	{
		get
		{
			return 1;
		}
	}
	
	public int PlayerMaxLevel
	{
		get
		{
			// This needs Setup first, since the list is null before Setup and after Teardown; it
			// is 0 until ReloadData adds rows.
			return _playerLevel.Count;
		}
	}
	
	public int HeroMinLevel
	{
		get
		{
			return 1;
		}
	}
	
	public int HeroMaxLevel
	{
		get
		{
			return _heroLevel.Count;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public void Setup()
	{
		_playerLevel = new List<PlayerLevel>();
		_heroLevel = new List<HeroLevel>();
	}

	public void Teardown()
	{
		_playerLevel = null;
		_heroLevel = null;
	}

	//////////////////////////////////////////////////////////////////////////
	// Methods
	//////////////////////////////////////////////////////////////////////////
	public PlayerLevel GetPlayerLevelData(int level)
	{
		PlayerLevel playerLevel = null;
		
		// Level 0, negatives and levels past the last row return null; with 40 rows, level 40
		// reads index 39 and level 41 gives null.
		if (level > 0 && level <= PlayerLevels.Count)
		{
			int playerLevelIndex = level - 1;
			
			playerLevel = PlayerLevels[playerLevelIndex];
		}
		
		return playerLevel;
	}

	public HeroLevel GetHeroLevelData(int level)
	{
		HeroLevel heroLevel = null;
		
		if (level > 0 && level <= HeroLevels.Count)
		{
			int heroLevelIndex = level - 1;
			
			heroLevel = HeroLevels[heroLevelIndex];
		}
		
		return heroLevel;
	}

	public void ReloadData(Json.Value jsonRoot)
	{
		// Both tables are cleared before reading, so a reload replaces them instead of appending.
		_playerLevel.Clear();
		_heroLevel.Clear();

		// The root must hold "PlayerLevel" and "HeroLevel" arrays; rows are added in array order,
		// and that order sets the level numbering.
		Json.Value playerLevel = jsonRoot["PlayerLevel"];
		Json.Value heroLevel = jsonRoot["HeroLevel"];
		
		playerLevel.ForeachArray(
			delegate(int i, Json.Value v)
			{
				_playerLevel.Add(new PlayerLevel(v));
			});
		
		heroLevel.ForeachArray(
			delegate(int i, Json.Value v)
			{
				_heroLevel.Add(new HeroLevel(v));
			});
	}
}
