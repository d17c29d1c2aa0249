// Stand-in for the NGUI plug-in: UIPanel, the container that groups widgets (alpha, depth, anchors, clip area).
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	int mDepth;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	Vector4 mClipRange;

	/// <summary>Fade width at the clip edges.</summary>
	public Vector2 clipSoftness = Vector2.zero;

	/// <summary>How far the clip area is moved from the base region (a scroll view moves it against its content).</summary>
	public Vector2 clipOffset = Vector2.zero;

	/// <summary>The clip area before the offset: centre x, y and size width, height (the whole screen when unset).</summary>
	public Vector4 baseClipRegion
	{
		get
		{
			if (mClipRange.z > 0f && mClipRange.w > 0f) return mClipRange;
			Vector2 size = NGUITools.screenSize;
			return new Vector4(0f, 0f, size.x, size.y);
		}
		set { mClipRange = value; }
	}

	public float width { get { return baseClipRegion.z; } }

	/// <summary>The visible area in the panel's space: the clip region moved by the clip offset.</summary>
	public override Vector3[] localCorners
	{
		get
		{
			Vector4 r = baseClipRegion;
			float x0 = r.x + clipOffset.x - r.z * 0.5f, x1 = x0 + r.z;
			float y0 = r.y + clipOffset.y - r.w * 0.5f, y1 = y0 + r.w;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	/// <summary>Rebuilds the panel's draw calls; nothing is drawn by the stand-in.</summary>
	public void Refresh() { }
}
