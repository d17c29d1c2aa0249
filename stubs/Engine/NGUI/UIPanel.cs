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

	/// <summary>The visible area: the whole screen, centred on the panel.</summary>
	public override Vector3[] localCorners
	{
		get
		{
			Vector2 size = NGUITools.screenSize;
			float x = size.x * 0.5f, y = size.y * 0.5f;
			return new Vector3[]
			{
				new Vector3(-x, -y, 0f),
				new Vector3(-x, y, 0f),
				new Vector3(x, y, 0f),
				new Vector3(x, -y, 0f),
			};
		}
	}

	/// <summary>Rebuilds the panel's draw calls; nothing is drawn by the stand-in.</summary>
	public void Refresh() { }
}
