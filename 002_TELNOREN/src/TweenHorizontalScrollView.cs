using UnityEngine;

/// <summary>
/// Scrolls a scroll view's content by an offset over a duration, as a drag would.
/// </summary>
public class TweenHorizontalScrollView : UITweener
{
	#region Fields

	/// <summary>The whole move, in the content's local units.</summary>
	public Vector3 offset;

	private UIScrollView _scrollView;
	private Vector3 _applied;

	#endregion

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (_scrollView == null)
		{
			return;
		}
		Vector3 target = offset * factor;
		_scrollView.MoveRelative(target - _applied);
		_applied = target;
	}

	/// <summary>Starts moving scrollView's content by offset over duration seconds.</summary>
	public static TweenHorizontalScrollView Begin(UIScrollView scrollView, float duration, Vector3 offset)
	{
		TweenHorizontalScrollView comp = UITweener.Begin<TweenHorizontalScrollView>(scrollView.gameObject, duration);
		comp._scrollView = scrollView;
		comp.offset = offset;
		comp._applied = Vector3.zero;
		EndIfInstant(comp);
		return comp;
	}
}
