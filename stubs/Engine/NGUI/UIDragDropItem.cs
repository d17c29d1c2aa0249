// Stand-in for the NGUI plug-in: UIDragDropItem, an object the player can drag and drop on another one.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	/// <summary>True from the start of a drag until the item is dropped.</summary>
	protected bool mDragging;

	protected virtual void Start() { }

	void OnDragStart()
	{
		if (enabled && !mDragging) OnDragDropStart();
	}

	void OnDragEnd()
	{
		if (!mDragging) return;
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		OnDragDropRelease(touch != null ? touch.current : null);
	}

	/// <summary>The drag begins.</summary>
	protected virtual void OnDragDropStart()
	{
		mDragging = true;
	}

	/// <summary>The item is let go over the surface (null when over nothing).</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
	}
}
