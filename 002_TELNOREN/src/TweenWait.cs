using UnityEngine;

/// <summary>
/// A tween that changes nothing: it only takes its duration, so its onFinished list runs after a
/// pause. Used to space out the steps of UI animations.
/// </summary>
public class TweenWait : UITweener
{
	protected override void OnUpdate(float factor, bool isFinished)
	{
	}

	/// <summary>Starts a wait of duration seconds on go.</summary>
	public static TweenWait Begin(GameObject go, float duration)
	{
		TweenWait comp = UITweener.Begin<TweenWait>(go, duration);
		EndIfInstant(comp);
		return comp;
	}
}
