using System;
using UnityEngine;

/// <summary>
/// This class listens for different events in the Zatanna cards.
/// Currently it only listens on the CastZing event, as it needs to know
/// when to move the newly added talisman off of the card, or when to just
/// move the card.
/// </summary>
public class ZatannaCardEventListener : MonoBehaviour
{
	private float _timestamp;
	private Action _onEventTriggeredAction;

	public void OnCastZingEvent()
	{
		if (_onEventTriggeredAction != null)
		{
			_onEventTriggeredAction();
			// Cleared after running so the action fires once, whether from the event or the
			// timeout.
			_onEventTriggeredAction = null;
		}
	}

	public void SetAction(Action action)
	{
		_onEventTriggeredAction = action;
		// Resets the timeout so each new action gets its full 5 seconds.
		_timestamp = 0f;
	}

	/// <summary>
	/// This update should never be called unless you set action and wait
	/// on no longer getting animation events.
	/// </summary>
	public void Update()
	{
		if (_onEventTriggeredAction != null)
		{
			_timestamp += Time.deltaTime;
			// Fallback: fires the action after 5 seconds if the CastZing animation event never
			// arrives.
			if (_timestamp > 5f)
			{
				OnCastZingEvent();
			}
		}
	}
}
