/*
 * Answers campaign and map availability questions from campaign prototypes, the player's map
 * completion state and the event schedule. The list of visible campaigns, sorted by Order, is
 * built on first access and reused until RefreshCampaigns drops it. Each rebuild queues an
 * AvailableCampaignsUpdated event. A campaign is available when its chain of required campaigns is
 * available and complete and the schedule marks it active now. Map unlocking builds on this by
 * checking whether normal maps are complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CampaignManager
{
	public const string AvailableCampaignsUpdatedEvent = "AvailableCampaignsUpdated";

	private RalveRen _app;

	private List<CampaignPrototype> _orderedCampaigns;

	/// <summary>
	/// Returns null if read before Setup or after Teardown. IDs that are null, empty, lack a
	/// prototype or aren't Visible are left out.
	/// </summary>
	public List<CampaignPrototype> AvailableCampaigns
	{
		get
		{
			if (_orderedCampaigns == null && _app != null)
			{
				ProtoDBManager protoDB = _app.GetProtoDB();
				Json.Value allCampaignIDs = _app.GetCharacterAttributeIndex().GetAllCampaignIDs();
				_orderedCampaigns = new List<CampaignPrototype>();
				allCampaignIDs.ForeachArray(delegate(int i, Json.Value c)
				{
					string id = c.AsString;
					if (!c.IsNull && !string.IsNullOrEmpty(id))
					{
						CampaignPrototype campaign = protoDB.GetPrototype<CampaignPrototype>(id);
						if (campaign != null && campaign.Visible)
						{
							_orderedCampaigns.Add(campaign);
						}
					}
				});
				_orderedCampaigns.Sort(CampaignSort);
				// Queued on every rebuild, including the first read after RefreshCampaigns.
				_app.GetEventManager().QueueEvent(new ObjectEvent(AvailableCampaignsUpdatedEvent, null));
			}
			return _orderedCampaigns;
		}
	}

	public EventScheduleManager ScheduleManager
	{
		get;
		private set;
	}

	public void Setup(RalveRen app)
	{
		_app = app;
		ScheduleManager = new EventScheduleManager();
		ScheduleManager.Setup(app);
	}

	public void Teardown()
	{
		_app = null;
		if (_orderedCampaigns != null)
		{
			_orderedCampaigns.Clear();
			_orderedCampaigns = null;
		}
		if (ScheduleManager != null)
		{
			ScheduleManager.Teardown();
			ScheduleManager = null;
		}
	}

	/// <summary>
	/// Only drops the cache; the rebuild and its event happen on the next read of
	/// AvailableCampaigns.
	/// </summary>
	public void RefreshCampaigns()
	{
		if (_orderedCampaigns != null)
		{
			_orderedCampaigns.Clear();
			_orderedCampaigns = null;
		}
	}

	/// <summary>
	/// Recurses up the RequiredCampaign chain. Example: if C requires B and B requires A, then C is
	/// available only when A and B are both available and complete and C is active now. A required
	/// ID that isn't among the available campaigns is ignored rather than blocking.
	/// </summary>
	public bool IsCampaignAvailable(CampaignPrototype campaign)
	{
		bool available = true;
		if (!string.IsNullOrEmpty(campaign.RequiredCampaign))
		{
			CampaignPrototype requiredCampaign = GetCampaign(campaign.RequiredCampaign);
			if (requiredCampaign != null)
			{
				available &= IsCampaignAvailable(requiredCampaign) && IsCampaignComplete(requiredCampaign);
			}
		}
		return available && ScheduleManager.IsCampaignActive(campaign, ServerTime.Now);
	}

	public bool IsCampaignVisible(CampaignPrototype campaign)
	{
		return ScheduleManager.IsCampaignVisible(campaign, ServerTime.Now);
	}

	public bool IsCampaignMapVisible(CampaignPrototype campaign, int _mapIndex)
	{
		return IsCampaignVisible(campaign);
	}

	public bool IsCampaignComplete(int campaignIndex)
	{
		CampaignPrototype campaign = AvailableCampaigns[campaignIndex];
		return IsCampaignComplete(campaign);
	}

	/// <summary>
	/// A campaign is complete when the normal map of its last entry is complete; a campaign with no
	/// maps is never complete.
	/// </summary>
	public bool IsCampaignComplete(CampaignPrototype campaign)
	{
		bool result = false;
		int lastMapIndex = campaign.Maps.Length - 1;
		if (lastMapIndex >= 0)
		{
			MapPrototype prototype = _app.GetProtoDB().GetPrototype<MapPrototype>("Map", campaign.Maps[lastMapIndex].NormalMapID);
			result = _app.GetProfile().MapStateManager.IsMapComplete(prototype);
		}
		return result;
	}

	/// <summary>
	/// Map 0 is open in any available campaign. A later map goes through IsCampaignMapUnlocked,
	/// treated as normal when mapId equals that slot's normal map ID and as hard otherwise.
	/// </summary>
	public bool IsMapAvailableInCampaign(CampaignPrototype campaign, int mapIndex, string mapId)
	{
		bool result = false;
		bool campaignAvailable = IsCampaignAvailable(campaign);
		if (campaignAvailable)
		{
			if (campaign.AllMapsUnlocked)
			{
				result = true;
			}
			else
			{
				result = mapIndex == 0;
				if (mapIndex > 0)
				{
					result = IsCampaignMapUnlocked(campaign, mapIndex, campaign.Maps[mapIndex].NormalMapID == mapId);
				}
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns -1 when no available campaign lists the map as a normal or hard map.
	/// </summary>
	public int GetCampaignIndexForMap(string mapId)
	{
		return AvailableCampaigns.FindIndex((CampaignPrototype x) => Array.FindIndex(x.Maps, (CampaignMap m) => m.NormalMapID == mapId || m.HardMapID == mapId) >= 0);
	}

	public CampaignPrototype GetCampaignForMap(string mapId)
	{
		for (int i = 0; i < AvailableCampaigns.Count; i++)
		{
			CampaignPrototype campaignPrototype = AvailableCampaigns[i];
			foreach (CampaignMap campaignMap in campaignPrototype.Maps)
			{
				if (campaignMap.NormalMapID == mapId || campaignMap.HardMapID == mapId)
				{
					return campaignPrototype;
				}
			}
		}
		return null;
	}

	public int GetCampaignMapIndex(CampaignPrototype campaignProto, string mapId)
	{
		int i = 0;
		for (int mapCount = campaignProto.Maps.Length; i < mapCount; i++)
		{
			CampaignMap campaignMap = campaignProto.Maps[i];
			if (campaignMap.NormalMapID == mapId || campaignMap.HardMapID == mapId)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Walks backwards from the last map and returns the highest index unlocked for the mode, with
	/// mode 0 treated as normal. A map with no ID for the mode ends the search with -1, as does
	/// finding no unlocked map.
	/// </summary>
	public int GetLastAvailableCampaignMapIndex(CampaignPrototype campaignProto, int mode)
	{
		int mapIndex = campaignProto.Maps.Length - 1;
		for (; mapIndex >= 0; mapIndex--)
		{
			CampaignMap campaignMap = campaignProto.Maps[mapIndex];
			string mapID = campaignMap.GetMapID(mode);
			if (!string.IsNullOrEmpty(mapID))
			{
				if (IsCampaignMapUnlocked(campaignProto, mapIndex, mode == 0))
				{
					break;
				}
				continue;
			}
			mapIndex = -1;
			break;
		}
		return mapIndex;
	}

	/// <summary>
	/// Unlike GetCampaignForMap, this searches every campaign ID in the attribute index, including
	/// hidden campaigns, and keeps the first match.
	/// </summary>
	public CampaignPrototype GetPrototypeForMap(string mapId)
	{
		Json.Value allCampaignIDs = _app.GetCharacterAttributeIndex().GetAllCampaignIDs();
		CampaignPrototype campaignProto = null;
		allCampaignIDs.ForeachArray(delegate(int i, Json.Value v)
		{
			if (campaignProto == null)
			{
				CampaignPrototype prototype = _app.GetProtoDB().GetPrototype<CampaignPrototype>(v.AsString);
				CampaignMap campaignMap = (prototype != null) ? Array.Find(prototype.Maps, (CampaignMap x) => x.NormalMapID == mapId || x.HardMapID == mapId) : null;
				if (campaignMap != null)
				{
					campaignProto = prototype;
				}
			}
		});
		return campaignProto;
	}

	public CampaignPrototype GetCampaign(string campaignProtoId)
	{
		return AvailableCampaigns.Find((CampaignPrototype x) => x.ProtoID == campaignProtoId);
	}

	public int GetCampaignIndex(string campaignProtoId)
	{
		return AvailableCampaigns.FindIndex((CampaignPrototype x) => x.ProtoID == campaignProtoId);
	}

	public int GetCampaignIndex(CampaignPrototype campaign)
	{
		return AvailableCampaigns.IndexOf(campaign);
	}

	/// <summary>
	/// Ascending by Order.
	/// </summary>
	private static int CampaignSort(CampaignPrototype a, CampaignPrototype b)
	{
		return a.Order - b.Order;
	}

	/// <summary>
	/// A normal map unlocks when the previous normal map is complete, and the first normal map is
	/// always unlocked. A hard map unlocks when the normal map at the same index is complete.
	/// Example: hard map 2 needs normal map 2, and normal map 2 needs normal map 1.
	/// </summary>
	public bool IsCampaignMapUnlocked(CampaignPrototype campaign, int mapIndex, bool isNormalMap)
	{
		if (isNormalMap)
		{
			if (mapIndex == 0)
			{
				return true;
			}
			return IsMapCompleted(campaign, mapIndex - 1, true);
		}
		return IsMapCompleted(campaign, mapIndex, true);
	}

	/// <summary>
	/// Out-of-range indices return false.
	/// </summary>
	public bool IsMapCompleted(CampaignPrototype campaign, int mapIndex, bool isNormalMap)
	{
		if (mapIndex >= campaign.Maps.Length || mapIndex < 0)
		{
			return false;
		}
		CampaignMap campaignMap = campaign.Maps[mapIndex];
		string mapId = (!isNormalMap) ? campaignMap.HardMapID : campaignMap.NormalMapID;
		MapPrototype prototype = _app.GetProtoDB().GetPrototype<MapPrototype>("Map", mapId);
		return _app.GetProfile().MapStateManager.IsMapComplete(prototype);
	}

	/// <summary>
	/// Returns the first incomplete campaign of the type in Order. If all are complete it returns
	/// the last one, and it returns null when no campaign of that type is available.
	/// </summary>
	public CampaignPrototype GetCurrentlyActiveCampaign(CampaignType type)
	{
		List<CampaignPrototype> campaignsOfType = AvailableCampaigns.FindAll((CampaignPrototype x) => x.Type == type);
		CampaignPrototype campaignPrototype = null;
		int i = 0;
		for (int count = campaignsOfType.Count; i < count; i++)
		{
			CampaignPrototype candidate = campaignsOfType[i];
			if (!IsCampaignComplete(candidate))
			{
				campaignPrototype = candidate;
				break;
			}
		}
		if (campaignPrototype == null)
		{
			int lastIndex = campaignsOfType.Count - 1;
			if (lastIndex >= 0 && lastIndex < campaignsOfType.Count)
			{
				campaignPrototype = campaignsOfType[campaignsOfType.Count - 1];
			}
		}
		return campaignPrototype;
	}
}
