using System.Globalization;
using UnityEngine;

/// <summary>
/// Counts the number shown by a label from one value to another: the label reads the current
/// value in the given number format, followed by suffix. With increment set, the shown value moves
/// in steps of that size (the last step lands on the end value).
/// </summary>
public class TweenValue : UITweener
{
	#region Fields

	public float from;
	public float to;
	/// <summary>A .NET number format ("N0" shows 1234 as "1,234").</summary>
	public string format = "N0";
	public string suffix = string.Empty;
	/// <summary>Size of a step of the shown value; 0 or less moves smoothly.</summary>
	public float increment = 0f;

	private UILabel _label;

	#endregion

	/// <summary>The value shown now.</summary>
	public float value { get; private set; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float current = from + (to - from) * factor;
		if (increment > 0f && !isFinished && factor < 1f)
		{
			float moved = current - from;
			current = from + Mathf.Sign(moved) * Mathf.Floor(Mathf.Abs(moved) / increment) * increment;
		}
		if (factor >= 1f || isFinished)
		{
			current = to;
		}
		value = current;

		if (_label == null)
		{
			UILabel[] labels = GetComponents<UILabel>();
			_label = labels.Length > 0 ? labels[0] : null;
		}
		if (_label != null)
		{
			CultureInfo culture = LocalizationManager.currentCulture ?? CultureInfo.CurrentCulture;
			_label.text = current.ToString(format, culture) + suffix;
		}
	}

	/// <summary>Starts counting the label on go from "from" to "to" over duration seconds.</summary>
	public static TweenValue Begin(GameObject go, float duration, float from, float to, string format = "N0")
	{
		TweenValue comp = UITweener.Begin<TweenValue>(go, duration);
		comp.from = from;
		comp.to = to;
		comp.format = format;
		comp.suffix = string.Empty;
		comp.increment = 0f;
		comp.Sample(0f, false);
		EndIfInstant(comp);
		return comp;
	}
}
