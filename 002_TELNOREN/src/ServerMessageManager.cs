/*
 * Dispatches server-pushed messages by type. HandleMessages turns each array element into a
 * ServerMessage, and Notify calls every callback registered for its Type in registration order. A
 * default callback, if set, gets only messages no typed callback handled. Setup must run before
 * Register or Notify, since it creates the callback map.
 */
using UnityEngine;
using System.Collections.Generic;

public class ServerMessage
{
	public string id;
	public string type;
	public long startTime;
	public long endTime;
	public long triggerCount;
	public Json.Value extraData;
}

public class ServerMessageManager
{
	public delegate void ServerMessageCallback(ServerMessage message);

	private ServerMessageCallback defaultCallback;
	private Dictionary<string, List<ServerMessageCallback>> notifiers;

	public void Setup()
	{
		notifiers = new Dictionary<string, List<ServerMessageCallback>>();
	}

	public void Teardown()
	{
		UnregisterDefault();
		// Clears the registrations but keeps the map, so Register works again without another
		// Setup.
		notifiers.Clear();
	}

	public void HandleMessages(Json.Value messages)
	{
		messages.ForeachArray( (index, v) =>
		{
			ServerMessage m = new ServerMessage();
			m.id = v["Id"].AsString;
			m.type = v["Type"].AsString;
			m.startTime = v["StartTime"].AsLong;
			m.endTime = v["EndTime"].AsLong;
			m.triggerCount = v["TriggerCount"].AsLong;
			m.extraData = v["ExtraData"];

			Notify(m.type, m);
		});
	}

	public void RegisterDefault(ServerMessageCallback callback)
	{
		defaultCallback = callback;
	}

	public void UnregisterDefault()
	{
		defaultCallback = null;
	}

	public void Register(string type, ServerMessageCallback callback)
	{
		List<ServerMessageCallback> l;
		bool exists = notifiers.TryGetValue(type, out l);

		if (exists)
		{
			// A duplicate trips the assertion and is then still added.
			DebugUtils.Assert(!l.Contains(callback), "Registering Callback that already exists: ", callback);
			l.Add(callback);
		}
		else
		{
			notifiers.Add(type, new List<ServerMessageCallback>());
			notifiers[type].Add(callback);
		}
	}

	public void Unregister(string type, ServerMessageCallback callback)
	{
		List<ServerMessageCallback> l;
		bool exists = notifiers.TryGetValue(type, out l);

		if (exists)
		{
			DebugUtils.Assert(l.Contains(callback), "Unregistering Callback that doesn't exist: ", callback);
			l.Remove(callback);
		}
		else
		{
			DebugUtils.Assert(exists, "Unregistering Callback from type: ", type, " that doesn't exist.");
		}
	}

	public void Notify(string type, ServerMessage message)
	{
		List<ServerMessageCallback> l;
		bool exists = notifiers.TryGetValue(type, out l);
		bool anyNotified = false;

		if (exists)
		{
			for (int i = 0; i < l.Count; ++i)
			{
				l[i](message);
				anyNotified = true;
			}
		}

		// The default also runs for a type whose list exists but has become empty through
		// Unregister.
		if (!anyNotified && defaultCallback != null)
		{
			defaultCallback(message);
		}
	}
}
