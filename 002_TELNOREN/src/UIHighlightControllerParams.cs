using System;
using UnityEngine;

/// <summary>
/// What the highlight screen (UIHighlightController) points at and how: the target, the size of
/// the hole when the target has no widget, the arrow, and what a tap on the target does.
/// </summary>
public class UIHighlightControllerParams
{
	/// <summary>The object to point at.</summary>
	public UIHighlight highlight;
	/// <summary>Runs when the highlighted target is tapped.</summary>
	public Action clickCallback;
	/// <summary>Where the highlight listens for taps and for popups opening and closing.</summary>
	public EventManager eventManager;
	/// <summary>Size of the hole when the target has no widget to take it from.</summary>
	public Vector2 size = Vector2.zero;
	/// <summary>Shift of the hole from a world target's screen point, in pixels.</summary>
	public Vector2 offset = Vector2.zero;
	/// <summary>Extra room around the target, in pixels.</summary>
	public float padding = 10f;
	public UIHighlightStyle style = UIHighlightStyle.Circle;
	public bool showArrow = true;
	public UIHighlightArrowOrientation arrowOrientation = UIHighlightArrowOrientation.Top;
	/// <summary>Keep the hole on the target as it moves (anchored), rather than placing it once.</summary>
	public bool attachToObject = true;
	/// <summary>The target is a hold button: only press-and-hold gets through.</summary>
	public bool holdToDismiss = false;
	public bool hideWhenShowingPopups = false;
	public float fadeInTime = 0.3f;
	public bool showSecondaryHighlight = false;
	public Transform SecondaryHighlightPosition;
}
