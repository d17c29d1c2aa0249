/*
 * Slides a HUD drawer between its scene position (open) and a closed position, with a 0.3 second
 * tween per toggle.
 */
using UnityEngine;

public class HUDMoreButtonControls : MonoBehaviour 
{
	public UIWidget drawer;
	public GameObject drawerDestinationPlaceholder;

	private Vector3 openPos;
	public bool isOpen = false;
	public bool toggling = false;

	public Vector3 ClosedPos()
	{
		// Mirrors the placeholder's y about zero. A placeholder at y=120 gives a closed position
		// of (0,-120,0).
		return new Vector3(0.0f, -drawerDestinationPlaceholder.transform.localPosition.y, 0.0f);
	}

	public void Start()
	{
		openPos = drawer.transform.localPosition;
		drawer.transform.localPosition = ClosedPos();
	}

	public void OnToggle()
	{
		if(!toggling)
		{
			toggling = true;

			TweenPosition tp = UITweener.Begin<TweenPosition>(drawer.gameObject, 0.3f);
			if(isOpen)
			{
				tp.from = openPos;
				tp.to = ClosedPos();
			}
			else
			{
				tp.from = ClosedPos();
				tp.to = openPos;
			}

			// Registered as a one-shot delegate. isOpen flips only when the tween finishes, and
			// until then toggling makes further presses do nothing.
			EventDelegate.Add(tp.onFinished, delegate() {
				toggling = false;
				isOpen = !isOpen;
			}, true);
		}
	}
}
