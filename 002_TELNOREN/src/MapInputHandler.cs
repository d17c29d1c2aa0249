/*
 * Forwards pointer events on this object's collider to mapManager: a click calls Tap, drag start
 * and each drag step call Drag with the current touch position, drag end calls EndDrag, and scroll
 * is multiplied by scrollFactors.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class MapInputHandler : MonoBehaviour 
{
	public MapManager mapManager;

	void OnClick()
	{
		UICamera.MouseOrTouch input = UICamera.currentTouch;
		mapManager.Tap(input.pos);
	}

	void OnDragStart()
	{
		UICamera.MouseOrTouch input = UICamera.currentTouch;
		mapManager.Drag(input.pos);
	}

	void OnDrag(Vector2 delta)
	{
		UICamera.MouseOrTouch input = UICamera.currentTouch;
		mapManager.Drag(input.pos);
	}

	void OnDragEnd()
	{
		UICamera.MouseOrTouch input = UICamera.currentTouch;
		mapManager.EndDrag(input.pos);
	}

	void OnScroll(float scroll)
	{
		mapManager.ScrollMap(mapManager.scrollFactors * scroll);
	}
}
