public class CampaignMap
{
	private Json.Value _data;
	private string _name;
	private string _description;
	private string _conditionsDescription;
	private string _image;
	private string _bigImage;
	private string _inboxImage;
	private string _mapSetId;
	private string _mapImage;
	private CampaignType _type;
	private CampaignAffinity _affinity;
	private int _dailyMaximum;
	private int _cooldown;
	private string _refreshCurrencyId;
	private int _refreshCurrencyValue;
	private string _resetCountCurrencyId;
	private int _resetCountCurrencyValue;
	private int _maximumResets;

	public string MapImage { get{ return _mapImage; } }

	public CampaignType Type { get{ return _type; } }

	// Ensuring a non null return value for (Name / Description / ConditionsDescription ) protects all callers and simplifies data complexity.
	public string Name { get { return _name ?? string.Empty; } }
	public string Description { get { return _description ?? string.Empty; } }
	/// <summary>
	/// Unlike Name and Description, this one can return null.
	/// </summary>
	public string ConditionsDescription { get { return _conditionsDescription; } }

	public string Image { get { return _image; } }

	public string BigImage { get { return _bigImage; } }

	public string InboxImage { get { return _inboxImage; } }

	public string ScriptedBattleRewardsID { get { return _data["ScriptedBattleRewardsID"].AsString; } }

	public string ScriptedBattleID { get { return _data["ScriptedBattleID"].AsString; } }

	public string CurrencyID { get { return _data["CurrencyID"].AsString; } }

	public int CurrencyValue { get { return _data["CurrencyValue"].AsInt; } }

	public CampaignAffinity Affinity { get { return _affinity; } }

	public int DailyMaximum { get { return _dailyMaximum; } }

	public int Cooldown { get { return _cooldown; } }

	public string RefreshCurrencyId { get { return _refreshCurrencyId; } }

	public int RefreshCurrencyValue { get { return _refreshCurrencyValue; } }

	public string ResetCountCurrencyId { get { return _resetCountCurrencyId; } }

	public int ResetCountCurrencyValue { get { return _resetCountCurrencyValue; } }

	public int MaximumResets { get { return _maximumResets; } }

	public int OpenDuration { get { return _data["OpenDuration"].AsInt; } }
	public int RelativeStartTimeOfDay { get { return _data["RelativeStartTimeOfDay"].AsInt; } }
	public int LockedInterval { get { return _data["LockedInterval"].AsInt; } }

	public static CampaignMap FromJson(Json.Value data)
	{
		return new CampaignMap
		{
			_data = data,
			_name = data["Name"].AsString,
			_description = data["Description"].AsString,
			_conditionsDescription = data["ConditionsDescription"].AsString,
			_image = data["Image"].AsString,
			_bigImage = data["BigImage"].AsString,
			_inboxImage = data["InboxImage"].AsString,
			_mapSetId = FrameworkHelpers.GetNullableLowercasedString(data["MapID"].AsString),
			_mapImage = data["MapImage"].AsString,
			_affinity = Json.Converter.AsEnum<CampaignAffinity>(data["Affinity"]),
			_type = Json.Converter.AsEnum<CampaignType>(data["Type"]),
			_dailyMaximum = data["DailyMaximum"].AsInt,
			_cooldown = data["Cooldown"].AsInt,
			_refreshCurrencyId = data["RefreshCurrencyId"].AsString,
			_refreshCurrencyValue = data["RefreshCurrencyValue"].AsInt,
			_resetCountCurrencyId = data["ResetCountCurrencyId"].AsString,
			_resetCountCurrencyValue = data["ResetCountCurrencyValue"].AsInt,
			_maximumResets = data["MaximumResets"].AsInt
		};
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public string MapSetID
	{
		get { return _mapSetId; }
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public string NormalMapID
	{
		get 
		{
			MapsetPrototype mapSet = RalveRen.Instance.GetProtoDB().GetPrototype<MapsetPrototype>(_mapSetId);
			// With no map set found, the set id itself is used as the normal map id.
			return (mapSet == null)? _mapSetId : mapSet.NormalMapId; 
		}
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public string HardMapID
	{
		get 
		{
			MapsetPrototype mapSet = RalveRen.Instance.GetProtoDB().GetPrototype<MapsetPrototype>(_mapSetId);
			// With no map set, there is no hard map and the result is null.
			return (mapSet == null) ? null : mapSet.HardMapId;
		}
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public string GetMapID(int mode)
	{
		// Mode 0 is normal and mode 1 is hard; any other value gives null.
		switch(mode)
		{
		case 0:
			return NormalMapID;
		case 1:
			return HardMapID;
		default:
			return null;
		}
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public int GetModeForMapID(string mapId)
	{
		// Returns -1 when the id matches neither map; normal is checked first, and a null hard id
		// never matches.
		int mode = -1;
		string normalMapID = NormalMapID;
		string hardMapID = HardMapID;
		if (normalMapID == mapId) // mode 0 / Normal
		{
			mode = 0;
		}
		else if(!string.IsNullOrEmpty(hardMapID) && hardMapID == mapId) // mode 1 / Hard
		{
			mode = 1;
		}
		return mode;
	}

	// Note: this is only valid for campaign maps which support multiple difficulties. Ensure that the campaign map is not a universal stage before calling this.
	public string GetMapIDForBattle(string battleId)
	{
		string mapId = null;
		string normalMapId = NormalMapID;
		string hardMapId = HardMapID;

		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		MapPrototype normalMap = protoDB.GetPrototype<MapPrototype>(normalMapId);
		// Normal is searched first, so a battle that is on both maps gives the normal id; null
		// means neither.
		if(MapStateManager.IsBattleOnMap(normalMap, battleId))
		{
			mapId = normalMapId;
		}
		else if(!string.IsNullOrEmpty(hardMapId))
		{
			MapPrototype hardMap = protoDB.GetPrototype<MapPrototype>(hardMapId);
			if(MapStateManager.IsBattleOnMap(hardMap, battleId))
			{
				mapId = hardMapId;
			}
		}
		return mapId;
	}
}
