using System.Collections.Generic;

/// <summary>
/// Queues network events and hands them, in the order they were raised, to the handlers registered
/// for their name when Update runs. A handler that returns true consumes the event, so the handlers
/// registered after it do not see it.
/// </summary>
public sealed class AlvitiaEventManager
{
	#region Fields
	private Dictionary<string, List<IAlvitiaEventHandler>> _handlers;
	private List<AlvitiaEvent> _queuedEvents;
	private List<AlvitiaEvent> _deliveringEvents;
	#endregion

	public AlvitiaEventManager()
	{
	}

	#region Lifecycle
	public void Setup()
	{
		_handlers = new Dictionary<string, List<IAlvitiaEventHandler>>();
		_queuedEvents = new List<AlvitiaEvent>();
		_deliveringEvents = new List<AlvitiaEvent>();
	}

	/// <summary>
	/// Drops the handlers and any event not yet delivered.
	/// </summary>
	public void Teardown()
	{
		_handlers.Clear();
		_handlers = null;
		_queuedEvents.Clear();
		_queuedEvents = null;
		_deliveringEvents.Clear();
		_deliveringEvents = null;
	}

	/// <summary>
	/// Delivers the events raised before this call; events that handlers raise while being
	/// delivered wait for the next Update.
	/// </summary>
	public void Update()
	{
		if (_queuedEvents.Count == 0)
		{
			return;
		}

		_deliveringEvents.AddRange(_queuedEvents);
		_queuedEvents.Clear();

		for (int i = 0, iend = _deliveringEvents.Count; i < iend; ++i)
		{
			Deliver(_deliveringEvents[i]);
		}
		_deliveringEvents.Clear();
	}
	#endregion

	#region Handlers
	/// <summary>
	/// A handler is registered once per event name; adding it again is ignored.
	/// </summary>
	public void AddHandler(IAlvitiaEventHandler handler, string eventName)
	{
		List<IAlvitiaEventHandler> list;
		if (!_handlers.TryGetValue(eventName, out list))
		{
			list = new List<IAlvitiaEventHandler>();
			_handlers[eventName] = list;
		}

		if (!list.Contains(handler))
		{
			list.Add(handler);
		}
	}

	public void RemoveHandler(IAlvitiaEventHandler handler, string eventName)
	{
		List<IAlvitiaEventHandler> list;
		if (_handlers.TryGetValue(eventName, out list))
		{
			list.Remove(handler);
		}
	}

	/// <summary>
	/// Queues the event; it reaches its handlers on the next Update.
	/// </summary>
	public void TriggerEvent(AlvitiaEvent evt)
	{
		_queuedEvents.Add(evt);
	}
	#endregion

	#region Helpers
	private void Deliver(AlvitiaEvent evt)
	{
		List<IAlvitiaEventHandler> list;
		if (!_handlers.TryGetValue(evt.Name, out list) || list.Count == 0)
		{
			return;
		}

		// A copy, so a handler may add or remove handlers while the event is delivered.
		IAlvitiaEventHandler[] handlers = list.ToArray();
		for (int i = 0; i < handlers.Length; ++i)
		{
			if (handlers[i].HandleAlvitiaEvent(evt))
			{
				break;
			}
		}
	}
	#endregion
}
