using System.Collections.Generic;

/// <summary>
/// The app's message board. Listeners register for an event name; TriggerEvent hands an event to
/// them at once, QueueEvent holds it until the next Update. Delivery stops at the first listener
/// whose HandleEvent returns true.
/// </summary>
public class EventManager
{
	#region Private fields

	private Dictionary<string, List<IEventListener>> _listeners = new Dictionary<string, List<IEventListener>>();
	private List<IEvent> _queue = new List<IEvent>();
	private List<IEvent> _delivering = new List<IEvent>();

	#endregion

	#region Public methods

	/// <summary>
	/// Registers the listener for the named event. A listener is kept once per name.
	/// </summary>
	public void AddListener(IEventListener listener, string eventName)
	{
		if (listener == null || eventName == null)
		{
			return;
		}

		List<IEventListener> list;
		if (!_listeners.TryGetValue(eventName, out list))
		{
			list = new List<IEventListener>();
			_listeners[eventName] = list;
		}

		if (!list.Contains(listener))
		{
			list.Add(listener);
		}
	}

	/// <summary>
	/// Removes the listener from the named event; unknown pairs are ignored.
	/// </summary>
	public void DetachListener(IEventListener listener, string eventName)
	{
		if (listener == null || eventName == null)
		{
			return;
		}

		List<IEventListener> list;
		if (_listeners.TryGetValue(eventName, out list))
		{
			list.Remove(listener);
			if (list.Count == 0)
			{
				_listeners.Remove(eventName);
			}
		}
	}

	/// <summary>
	/// Holds the event for delivery on the next Update.
	/// </summary>
	public void QueueEvent(IEvent evt)
	{
		if (evt != null)
		{
			_queue.Add(evt);
		}
	}

	/// <summary>
	/// Delivers the event now. Returns true when a listener consumed it.
	/// </summary>
	public bool TriggerEvent(IEvent evt)
	{
		if (evt == null)
		{
			return false;
		}

		List<IEventListener> list;
		if (!_listeners.TryGetValue(evt.GetName() ?? string.Empty, out list))
		{
			return false;
		}

		// A copy, so listeners may attach or detach while the event is handed round.
		IEventListener[] snapshot = list.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			if (!list.Contains(snapshot[i]))
			{
				continue;
			}
			if (snapshot[i].HandleEvent(evt))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Delivers the events queued before this call; events queued while delivering wait for the
	/// next Update.
	/// </summary>
	public void Update()
	{
		if (_queue.Count == 0)
		{
			return;
		}

		List<IEvent> swap = _delivering;
		_delivering = _queue;
		_queue = swap;

		for (int i = 0; i < _delivering.Count; i++)
		{
			TriggerEvent(_delivering[i]);
		}
		_delivering.Clear();
	}

	/// <summary>
	/// Drops every listener and queued event.
	/// </summary>
	public void Clear()
	{
		_listeners.Clear();
		_queue.Clear();
		_delivering.Clear();
	}

	#endregion
}
