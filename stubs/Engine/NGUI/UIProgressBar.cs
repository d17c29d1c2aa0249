// Stand-in for the NGUI plug-in: UIProgressBar, a bar whose value (0 to 1) sizes its foreground and runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public delegate void OnDragFinished();

	/// <summary>The bar whose onChange list is running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			ForceUpdate();
			UIProgressBar previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}

	/// <summary>The foreground covers the share of the background given by the value, along the fill direction.</summary>
	void ForceUpdate()
	{
		if (foregroundWidget == null || backgroundWidget == null) return;
		bool horizontal = fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft;
		if (horizontal) foregroundWidget.width = Mathf.RoundToInt(backgroundWidget.width * mValue);
		else foregroundWidget.height = Mathf.RoundToInt(backgroundWidget.height * mValue);
	}
}
