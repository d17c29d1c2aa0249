using System;
using Json;

/// <summary>
/// Campaign definition, category "Campaign": a set of maps ("Maps", see CampaignMap) of a Type and
/// SubType, with its name, description and image ("Name", "Description", "Image" localization keys
/// and asset), its place in the list ("Order"), the campaign that must be finished first
/// ("RequiredCampaign"), whether it is listed ("Visible") and whether all its maps start unlocked
/// ("AllMapsUnlocked").
///
/// Schedule (all times are server seconds, durations in hours): a campaign with an "OpenDuration"
/// of 0 or less is always open. Otherwise it opens once, at "InitialStartTime" (which falls at
/// "StartTimeOfDay" o'clock of its first day), and stays open for OpenDuration hours. Inside that
/// window each map opens "RelativeStartTimeOfDay" hours after the campaign opens, stays open for
/// its own OpenDuration, then stays locked for its "LockedInterval" before it opens again, until
/// the campaign closes; a map with no OpenDuration is open whenever the campaign is.
/// </summary>
public class CampaignPrototype : Prototype
{
	private const long Hour = 3600;
	private const long Day = 24 * Hour;

	#region Properties

	public CampaignMap[] Maps { get { return _maps; } }

	public CampaignType Type { get { return _type; } }

	public CampaignSubType SubType { get { return _subType; } }

	public int Order { get { return _order; } }

	/// <summary>
	/// Proto id of the campaign that must be completed first; empty when none.
	/// </summary>
	public string RequiredCampaign { get { return _requiredCampaign; } }

	public string _Name { get { return _name; } }

	public string _Description { get { return _description; } }

	public string _Image { get { return _image; } }

	public bool Visible { get { return _visible; } }

	public bool AllMapsUnlocked { get { return _allMapsUnlocked; } }

	public long InitialStartTime { get { return _initialStartTime; } }

	/// <summary>
	/// Hours the campaign stays open; 0 or less for a campaign that never closes.
	/// </summary>
	public int OpenDuration { get { return _openDuration; } }

	/// <summary>
	/// Hour of the day at which the campaign opens.
	/// </summary>
	public int StartTimeOfDay { get { return _startTimeOfDay; } }

	#endregion Properties

	/// <summary>
	/// The campaign map that is, or plays, the given map: its map set, or the normal or hard map of
	/// the set. Null when no map of the campaign matches.
	/// </summary>
	public CampaignMap GetCampaignMapForMapID(string mapID)
	{
		string id = FrameworkHelpers.GetNullableLowercasedString(mapID);
		for (int i = 0; i < _maps.Length; ++i)
		{
			CampaignMap map = _maps[i];
			if (map.MapSetID == id || map.GetModeForMapID(id) >= 0)
			{
				return map;
			}
		}
		return null;
	}

	protected override void OnSetup()
	{
		_maps = AsObjectArray<CampaignMap>(_data["Maps"], CampaignMap.FromJson);
		_type = Json.Converter.AsEnum<CampaignType>(_data["Type"]);
		_subType = _data["SubType"].IsNull ? CampaignSubType.None : Json.Converter.AsEnum<CampaignSubType>(_data["SubType"]);
		_order = _data["Order"].AsInt;
		_requiredCampaign = FrameworkHelpers.GetNullableLowercasedString(_data["RequiredCampaign"].AsString);
		_name = _data["Name"].AsString;
		_description = _data["Description"].AsString;
		_image = _data["Image"].AsString;
		_visible = _data["Visible"].IsNull || _data["Visible"].AsBoolean;
		_allMapsUnlocked = _data["AllMapsUnlocked"].AsBoolean;
		_initialStartTime = _data["InitialStartTime"].AsLong;
		_openDuration = _data["OpenDuration"].AsInt;
		_startTimeOfDay = _data["StartTimeOfDay"].AsInt;
	}

	private CampaignMap[] _maps = new CampaignMap[0];
	private CampaignType _type;
	private CampaignSubType _subType;
	private int _order;
	private string _requiredCampaign;
	private string _name;
	private string _description;
	private string _image;
	private bool _visible;
	private bool _allMapsUnlocked;
	private long _initialStartTime;
	private int _openDuration;
	private int _startTimeOfDay;

	#region Campaign schedule

	public static bool IsCampaignOpen(CampaignPrototype campaign, long time)
	{
		if (campaign.OpenDuration <= 0)
		{
			return true;
		}
		return time >= CampaignStart(campaign) && time < CampaignEnd(campaign);
	}

	/// <summary>
	/// Not open now: either not yet open or already over.
	/// </summary>
	public static bool IsCampaignClosed(CampaignPrototype campaign, long time)
	{
		return !IsCampaignOpen(campaign, time);
	}

	/// <summary>
	/// Seconds until an open campaign closes; long.MaxValue for one that never closes, 0 when it is
	/// not open.
	/// </summary>
	public static long GetTimeUntilCampaignCloses(CampaignPrototype campaign, long time)
	{
		if (campaign.OpenDuration <= 0)
		{
			return long.MaxValue;
		}
		return IsCampaignOpen(campaign, time) ? CampaignEnd(campaign) - time : 0;
	}

	/// <summary>
	/// Seconds until the campaign opens; 0 when it is open, -1 when it is over.
	/// </summary>
	public static long GetTimeUntilCampaignOpens(CampaignPrototype campaign, long time)
	{
		if (IsCampaignOpen(campaign, time))
		{
			return 0;
		}
		long start = CampaignStart(campaign);
		return time < start ? start - time : -1;
	}

	/// <summary>
	/// True when the campaign is open at some moment of the (UTC) day that holds the time.
	/// </summary>
	public static bool IsCampaignAvailableToday(CampaignPrototype campaign, long time)
	{
		if (campaign.OpenDuration <= 0)
		{
			return true;
		}
		long midnight = MidnightFor(time);
		return Overlaps(CampaignStart(campaign), CampaignEnd(campaign), midnight, midnight + Day);
	}

	/// <summary>
	/// Whether the player has unlocked the watchtower room where campaigns of this sub type are
	/// played.
	/// </summary>
	public static bool IsCampaignEventRoomUnlocked(CampaignSubType subType)
	{
		string roomName;
		switch (subType)
		{
		case CampaignSubType.CharacterEvent:
			roomName = CharacterEventsRoom.RoomName;
			break;
		case CampaignSubType.LegendaryEvent:
			roomName = LegendaryEventsRoom.RoomName;
			break;
		default:
			roomName = LiveEventsWatchtowerRoom.RoomName;
			break;
		}
		Profile profile = RalveRen.Instance.GetProfile();
		return profile != null && profile.ProfileData != null && profile.ProfileData.IsRoomUnlocked(roomName);
	}

	#endregion Campaign schedule

	#region Campaign map schedule

	public static bool IsCampaignMapOpen(CampaignPrototype campaign, int mapIndex, long time)
	{
		long start;
		long end;
		return FindMapWindow(campaign, mapIndex, time, out start, out end) && time >= start;
	}

	public static bool IsCampaignMapClosed(CampaignPrototype campaign, int mapIndex, long time)
	{
		return !IsCampaignMapOpen(campaign, mapIndex, time);
	}

	/// <summary>
	/// Seconds until the open map closes (its own window or the campaign's end, whichever is
	/// first); 0 when it is not open, long.MaxValue when it never closes.
	/// </summary>
	public static long GetTimeUntilCampaignMapCloses(CampaignPrototype campaign, int mapIndex, long time)
	{
		long start;
		long end;
		if (!FindMapWindow(campaign, mapIndex, time, out start, out end) || time < start)
		{
			return 0;
		}
		return end == long.MaxValue ? long.MaxValue : end - time;
	}

	/// <summary>
	/// Seconds until the map next opens; 0 when it is open, -1 when it will not open again.
	/// </summary>
	public static long GetTimeUntilCampaignMapOpens(CampaignPrototype campaign, int mapIndex, long time)
	{
		long start;
		long end;
		if (!FindMapWindow(campaign, mapIndex, time, out start, out end))
		{
			return -1;
		}
		return time >= start ? 0 : start - time;
	}

	/// <summary>
	/// True when the map is open at some moment of the (UTC) day that holds the time.
	/// </summary>
	public static bool IsCampaignMapAvailableToday(CampaignPrototype campaign, int mapIndex, long time)
	{
		long midnight = MidnightFor(time);
		long start;
		long end;
		return FindMapWindow(campaign, mapIndex, midnight, out start, out end) && start < midnight + Day;
	}

	#endregion Campaign map schedule

	#region Schedule helpers

	private static long CampaignStart(CampaignPrototype campaign)
	{
		return campaign.InitialStartTime;
	}

	private static long CampaignEnd(CampaignPrototype campaign)
	{
		return campaign.InitialStartTime + campaign.OpenDuration * Hour;
	}

	private static long MidnightFor(long time)
	{
		long offset = time % Day;
		if (offset < 0)
		{
			offset += Day;
		}
		return time - offset;
	}

	private static bool Overlaps(long startA, long endA, long startB, long endB)
	{
		return startA < endB && startB < endA;
	}

	/// <summary>
	/// The map's window that is open at the time, or else the next one to open. False when there is
	/// none (bad index, or the campaign is over). An always-open campaign with an always-open map
	/// gives a window without end (long.MaxValue).
	/// </summary>
	private static bool FindMapWindow(CampaignPrototype campaign, int mapIndex, long time, out long start, out long end)
	{
		start = 0;
		end = 0;
		if (campaign.Maps == null || mapIndex < 0 || mapIndex >= campaign.Maps.Length)
		{
			return false;
		}

		bool campaignForever = campaign.OpenDuration <= 0;
		long campaignStart = campaignForever ? long.MinValue : CampaignStart(campaign);
		long campaignEnd = campaignForever ? long.MaxValue : CampaignEnd(campaign);
		if (time >= campaignEnd)
		{
			return false;
		}

		CampaignMap map = campaign.Maps[mapIndex];
		if (map.OpenDuration <= 0)
		{
			start = campaignStart;
			end = campaignEnd;
			return true;
		}

		long firstStart = (campaignForever ? campaign.InitialStartTime : campaignStart) + map.RelativeStartTimeOfDay * Hour;
		long open = map.OpenDuration * Hour;
		long period = open + Math.Max(0, map.LockedInterval) * Hour;

		long windowStart = firstStart;
		if (time > firstStart)
		{
			windowStart = firstStart + ((time - firstStart) / period) * period;
			if (time >= windowStart + open)
			{
				windowStart += period;
			}
		}

		if (windowStart >= campaignEnd)
		{
			return false;
		}
		start = windowStart;
		end = Math.Min(windowStart + open, campaignEnd);
		return true;
	}

	#endregion Schedule helpers
}
