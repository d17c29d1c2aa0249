// Stand-in for the NGUI plug-in: UIToggle, an on/off control that shows its active sprite while on and runs onChange when flipped.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>The toggle whose onChange list is running.</summary>
	public static UIToggle current;

	public UIWidget activeSprite;
	public bool instantTween;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
			UIToggle previous = current;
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

	void OnClick()
	{
		if (enabled) value = !value;
	}

	/// <summary>This game's copy: plays the toggle's click sound; the stand-in has no audio, so nothing is heard.</summary>
	public void PlayButtonSound() { }
}
