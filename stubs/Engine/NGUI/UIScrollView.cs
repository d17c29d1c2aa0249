// Stand-in for the NGUI plug-in: UIScrollView, which shows a part of its content through its panel and moves the content.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	/// <summary>Which point of the content lines up with the same point of the view on ResetPosition.</summary>
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public bool disableDragIfFits;
	public bool restrictWithinPanel = true;
	public Vector3 currentMomentum = Vector3.zero;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;
	bool mHasOrigin;
	Vector3 mOrigin;
	bool mCalculatedBounds;
	Bounds mBounds;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>The box around the content widgets, in this object's space (kept until InvalidateBounds).</summary>
	public Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	/// <summary>True when the content is wider than the view (so there is something to scroll to sideways).</summary>
	public bool shouldMoveHorizontally { get { return bounds.size.x > ViewSize().x; } }

	/// <summary>True when the content is taller than the view.</summary>
	public bool shouldMoveVertically { get { return bounds.size.y > ViewSize().y; } }

	Vector2 ViewSize()
	{
		Vector3[] c = ViewCorners();
		return new Vector2(c[2].x - c[0].x, c[2].y - c[0].y);
	}

	/// <summary>The view in the content's first (unmoved) space: the panel's base clip region, or the screen.</summary>
	Vector3[] ViewCorners()
	{
		Vector4 r = panel != null ? panel.baseClipRegion : new Vector4(0f, 0f, NGUITools.screenSize.x, NGUITools.screenSize.y);
		float x0 = r.x - r.z * 0.5f, x1 = x0 + r.z;
		float y0 = r.y - r.w * 0.5f, y1 = y0 + r.w;
		return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
	}

	/// <summary>How far the content is moved from where it was laid out (the object's first position).</summary>
	Vector3 Offset
	{
		get
		{
			if (!mHasOrigin) { mHasOrigin = true; mOrigin = transform.localPosition; }
			return transform.localPosition - mOrigin;
		}
		set
		{
			if (!mHasOrigin) { mHasOrigin = true; mOrigin = transform.localPosition; }
			transform.localPosition = mOrigin + value;
			if (panel != null) panel.clipOffset = new Vector2(-value.x, -value.y);
		}
	}

	public void InvalidateBounds()
	{
		mCalculatedBounds = false;
	}

	/// <summary>Brings the content back to its start: its content pivot on the view's same point.</summary>
	public void ResetPosition()
	{
		InvalidateBounds();
		Vector2 po = UIWidget.GetPivotOffset(contentPivot);
		SetDragAmount(po.x, 1f - po.y, false);
	}

	/// <summary>
	/// Moves the content so that the given share of it is shown: x 0 = left edge in view, 1 = right edge;
	/// y 0 = top edge in view, 1 = bottom edge. Only the axes the scroll view moves along change.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Bounds b = bounds;
		Vector3[] view = ViewCorners();
		Vector3 offset = Offset;
		if (canMoveHorizontally) offset.x = Mathf.Lerp(view[0].x - b.min.x, view[2].x - b.max.x, x);
		if (canMoveVertically) offset.y = Mathf.Lerp(view[2].y - b.max.y, view[0].y - b.min.y, y);
		Offset = offset;
	}

	public void MoveRelative(Vector3 relative)
	{
		Offset = Offset + relative;
	}

	/// <summary>A scroll-wheel turn: moves the content along its axis by the share of the view given.</summary>
	public void Scroll(float delta)
	{
		Vector2 size = ViewSize();
		Vector3 move = Vector3.zero;
		if (canMoveVertically) move.y = -delta * size.y;
		else if (canMoveHorizontally) move.x = delta * size.x;
		MoveRelative(move);
		if (restrictWithinPanel) RestrictWithinBounds(true);
	}

	/// <summary>Pulls the content back so that it does not leave empty space in the view; true if it moved.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = bounds;
		Vector3[] view = ViewCorners();
		Vector3 offset = Offset;
		Vector3 fixedOffset = offset;
		if (canMoveHorizontally) fixedOffset.x = Limit(offset.x, view[0].x - b.min.x, view[2].x - b.max.x, false);
		if (canMoveVertically) fixedOffset.y = Limit(offset.y, view[0].y - b.min.y, view[2].y - b.max.y, true);
		if (fixedOffset == offset) return false;
		Offset = fixedOffset;
		currentMomentum = Vector3.zero;
		return true;
	}

	/// <summary>
	/// Keeps an offset between the one that puts the content's low edge on the view's low edge and the one that
	/// puts its high edge on the view's high edge. Content smaller than the view goes to the left or top edge.
	/// </summary>
	static float Limit(float offset, float lowEdgeFit, float highEdgeFit, bool smallGoesHigh)
	{
		if (highEdgeFit > lowEdgeFit) return smallGoesHigh ? highEdgeFit : lowEdgeFit;
		return Mathf.Clamp(offset, highEdgeFit, lowEdgeFit);
	}

	/// <summary>Scroll bars would move the content here; the stand-in has none, so the content stays.</summary>
	public void UpdatePosition() { }

	/// <summary>Moves the content so that the point (given in the content's own space) is at the view's centre.</summary>
	internal void CenterOn(Vector3 localPoint)
	{
		Vector3[] view = ViewCorners();
		Vector3 center = (view[0] + view[2]) * 0.5f;
		Vector3 offset = Offset;
		if (canMoveHorizontally) offset.x = center.x - localPoint.x;
		if (canMoveVertically) offset.y = center.y - localPoint.y;
		Offset = offset;
	}
}
