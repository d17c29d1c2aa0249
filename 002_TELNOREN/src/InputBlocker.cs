using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Stops touch input to the UI while something (a transition, an animation) must not be
/// interrupted. Blocks nest: the UI cameras are switched off at the first PushBlock and back on when
/// the last one is popped; ClearBlock drops every block at once.
/// </summary>
public static class InputBlocker
{
	#region Private fields

	private static int _blockCount = 0;
	private static List<UICamera> _disabledCameras = new List<UICamera>();

	#endregion

	public static void PushBlock()
	{
		_blockCount++;
		if (_blockCount == 1)
		{
			foreach (UICamera cam in Object.FindObjectsOfType<UICamera>())
			{
				if (cam.enabled)
				{
					cam.enabled = false;
					_disabledCameras.Add(cam);
				}
			}
		}
	}

	public static void PopBlock()
	{
		if (_blockCount == 0)
		{
			return;
		}

		_blockCount--;
		if (_blockCount == 0)
		{
			Release();
		}
	}

	public static void ClearBlock()
	{
		_blockCount = 0;
		Release();
	}

	private static void Release()
	{
		foreach (UICamera cam in _disabledCameras)
		{
			if (cam != null)
			{
				cam.enabled = true;
			}
		}
		_disabledCameras.Clear();
	}
}
