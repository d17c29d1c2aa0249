/*
 * Keeps the local notification configurations read from a JSON file, together with a cap on total
 * simultaneous notifications, and answers lookups by event trigger or by ID. Setup must run first;
 * ReloadData loads the file asynchronously, so lookups see the previous list until
 * OnLocalNotifsFileLoaded runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RALTARIOLocalNotificationDataManager
{
	private List<LocalNotificationConfig> _notifs;

	private int _maxTotalSimultaneousLocalNotifications;

	private AssetManager _assetManager;

	public int GetMaxTotalSimultaneousLocalNotifications()
	{
		return this._maxTotalSimultaneousLocalNotifications;
	}

	public void Setup(RalveRen app)
	{
		this._notifs = new List<LocalNotificationConfig>();
		this._assetManager = app.GetDataManager();
	}

	public void ReloadData()
	{
		this._assetManager.LoadAssetAsync<TextAsset>(Files.localNotifsFile, this.OnLocalNotifsFileLoaded, null, false, false);
	}

	private void OnLocalNotifsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
		// A missing asset or unparsable text is caught and logged, leaving value as Json null.
		Json.Value value = Json.Factory.Null;
		try
		{
			value = Json.Parser.Parse(assetHandle.asset.text);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to load local notifs file: " + ex.Message);
		}
		this._maxTotalSimultaneousLocalNotifications = value["MaxTotalSimultaneousLocalNotifications"].AsInt;
		// The list is cleared and rebuilt only for a parsed file, so a failed reload keeps the
		// previous configurations.
		if (!value.IsNull)
		{
			this._notifs.Clear();
			value["LocalNotifs"].ForeachArray(delegate(int i, Json.Value notif)
			{
				LocalNotificationConfig localNotificationConfig = new LocalNotificationConfig();
				localNotificationConfig.Load(notif);
				this._notifs.Add(localNotificationConfig);
			});
		}
		assetHandle.Release();
	}

	/// <summary>
	/// After this the list is null, so the lookup methods need a new Setup before use.
	/// </summary>
	public void Teardown()
	{
		this._notifs.Clear();
		this._notifs = null;
	}

	/// <summary>
	/// Returns the IDs of all matching configurations in file order; an empty result is returned
	/// and also logged as a warning.
	/// </summary>
	public List<string> GetLocalNotifIDsForEventTrigger(string eventTrigger)
	{
		List<string> notifIds = new List<string>();
		for (int i = 0; i < this._notifs.Count; i++)
		{
			if (this._notifs[i].eventTrigger == eventTrigger)
			{
				notifIds.Add(this._notifs[i].ID);
			}
		}
		if (notifIds.Count == 0)
		{
			LoggingManager.LogWarning("Local notification eventTrigger " + eventTrigger + " sent, but not local notifications are configured in data to use it");
		}
		return notifIds;
	}

	/// <summary>
	/// Returns the first configuration with that ID, or null when none matches.
	/// </summary>
	public LocalNotificationConfig GetConfigForId(string ID)
	{
		for (int i = 0; i < this._notifs.Count; i++)
		{
			if (this._notifs[i].ID == ID)
			{
				return this._notifs[i];
			}
		}
		return null;
	}
}
