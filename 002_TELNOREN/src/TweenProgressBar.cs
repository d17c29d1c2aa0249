using UnityEngine;

/// <summary>
/// Moves a progress bar's value to a target over a duration.
/// </summary>
public class TweenProgressBar : UITweener
{
	#region Fields

	public float from;
	public float to;

	private UIProgressBar _bar;

	#endregion

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (_bar != null)
		{
			_bar.value = from + (to - from) * factor;
		}
	}

	/// <summary>Starts moving bar from its current value to value over duration seconds.</summary>
	public static TweenProgressBar Begin(UIProgressBar bar, float duration, float value)
	{
		TweenProgressBar comp = UITweener.Begin<TweenProgressBar>(bar.gameObject, duration);
		comp._bar = bar;
		comp.from = bar.value;
		comp.to = value;
		EndIfInstant(comp);
		return comp;
	}
}
