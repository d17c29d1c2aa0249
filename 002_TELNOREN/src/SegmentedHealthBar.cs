/*
 * Sizes and positions a UITexture bar for a segment count. Awake caches the texture, then Setup
 * crops the horizontal UV range, moves the object on x and sets the widget width.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SegmentedHealthBar : MonoBehaviour {

	public int NumSegments;
	UITexture Texture;
	public int BarTextureWidth;
	public float EqM;
	public float EqB;
	public float xOffset;
	public int AdditionalTrim;

	void Awake()
	{
		Texture = gameObject.GetComponent<UITexture>();
		DebugUtils.Assert(Texture != null, "SegmentedHealthBar component on a GameObject that doesn't have a UITexture!");
	}

	public void Setup(int segments)
	{
		float dilation = EqM * segments + EqB*segments;

		float fraction = BarTextureWidth / dilation;

		Texture.uvRect = new Rect(0, 0, fraction, 1f);

		// For example, width 200, 4 segments and xOffset 10 give 50 - 10 - 100 = -60, so the width
		// below becomes 160 minus AdditionalTrim.
		float v = (float)BarTextureWidth / (float)segments - xOffset - (BarTextureWidth / 2);

		gameObject.transform.localPosition = new Vector3(v, gameObject.transform.localPosition.y, 0);

		//Don't know why, but it looks better this way...
		int width = BarTextureWidth - ((BarTextureWidth / 2) + (int)v) - (AdditionalTrim);

		Texture.width = width;
	}
}
