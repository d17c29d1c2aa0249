// Stand-in for the NGUI plug-in: UIWidget, a rectangle on screen that keeps its colour, alpha, depth, size and pivot.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnDimensionsChanged();

	/// <summary>Called after the width or height has changed.</summary>
	public OnDimensionsChanged onChange;

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public bool autoResizeBoxCollider;

	/// <summary>Width over height; kept for the caller, the size is not forced by it.</summary>
	public float aspectRatio = 1f;

	int mWidth = 100;
	int mHeight = 100;
	int mDepth;
	UIDrawCall mDrawCall;

	public override float alpha
	{
		get { return color.a; }
		set
		{
			Color c = color;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	/// <summary>The draw call this widget is batched in; nothing is drawn here, so there is none.</summary>
	public UIDrawCall drawCall { get { return mDrawCall; } }

	public virtual Shader shader { get { return null; } set { } }

	/// <summary>Where the pivot lies inside the widget: (0,0) bottom-left to (1,1) top-right.</summary>
	public Vector2 pivotOffset { get { return GetPivotOffset(pivot); } }

	/// <summary>Where the pivot lies inside a rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
	internal static Vector2 GetPivotOffset(Pivot pivot)
	{
		float x = 0.5f, y = 0.5f;
		switch (pivot)
		{
			case Pivot.TopLeft: case Pivot.Left: case Pivot.BottomLeft: x = 0f; break;
			case Pivot.TopRight: case Pivot.Right: case Pivot.BottomRight: x = 1f; break;
		}
		switch (pivot)
		{
			case Pivot.TopLeft: case Pivot.Top: case Pivot.TopRight: y = 1f; break;
			case Pivot.BottomLeft: case Pivot.Bottom: case Pivot.BottomRight: y = 0f; break;
		}
		return new Vector2(x, y);
	}

	/// <summary>Left, bottom, right, top edges relative to the pivot.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 d = drawingDimensions;
			return new Vector3[]
			{
				new Vector3(d.x, d.y, 0f),
				new Vector3(d.x, d.w, 0f),
				new Vector3(d.z, d.w, 0f),
				new Vector3(d.z, d.y, 0f),
			};
		}
	}

	public void SetDimensions(int w, int h)
	{
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		if (autoResizeBoxCollider)
		{
			BoxCollider box = NGUITools.Peek<BoxCollider>(gameObject);
			if (box != null) box.size = new Vector3(w, h, box.size.z);
		}
		if (onChange != null) onChange();
	}

	/// <summary>Anchors all four sides to the object, with the given pixel offsets from its edges.</summary>
	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left);
		rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom);
		topAnchor.Set(t, 1f, top);
		ResetAndUpdateAnchors();
	}

	public virtual void MarkAsChanged() { }

	public void Invalidate(bool includeChildren) { }

	public void RemoveFromPanel() { mDrawCall = null; }

	/// <summary>Fills the geometry of the widget; plain widgets have none.</summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }
}
