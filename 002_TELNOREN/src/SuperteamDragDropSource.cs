/*
 * Wires a hero list entry's hold button so that a press reports the character ID to onTap and a
 * hold of the configured touch time reports it to onTapAndHold. Nothing is registered when the
 * object has no HoldButtonElement or onTapAndHold is null.
 */
using System;
using UnityEngine;

public class SuperteamDragDropSource : MonoBehaviour
{
	private Action<string> _onTap;

	private Action<string> _onTapAndHold;

	public void Setup(string characterID, Action<string> onTap, Action<string> onTapAndHold)
	{
		_onTap = onTap;
		_onTapAndHold = onTapAndHold;
		HoldButtonElement component = GetComponent<HoldButtonElement>();
		if (component != null && onTapAndHold != null)
		{
			HoldButtonElement.HoldCallback startedcall = delegate
			{
				_onTapAndHold(characterID);
			};
			HoldButtonElement.HoldCallback pressEventcallback = delegate
			{
				_onTap(characterID);
			};
			component.RegisterHoldCallback(RalveRen.Instance.GetGlobalConfig().touchHoldTime, null, startedcall, null, pressEventcallback);
		}
	}

	private void OnDestroy()
	{
		_onTap = null;
		_onTapAndHold = null;
	}
}
