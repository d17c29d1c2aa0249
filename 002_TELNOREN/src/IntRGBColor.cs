using UnityEngine;

/// <summary>
/// A colour written as 0-255 channels, as the config files give it: { "R": 255, "G": 111, "B": 96,
/// "A": 255 } (alpha defaults to 255), or an array [r, g, b, a].
/// </summary>
public class IntRGBColor
{
	#region Public fields

	public int r;
	public int g;
	public int b;
	public int a;

	#endregion

	public IntRGBColor(int r, int g, int b, int a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// The colour with channels scaled to 0-1.
	/// </summary>
	public Color Color
	{
		get { return new Color(r / 255f, g / 255f, b / 255f, a / 255f); }
	}

	public static IntRGBColor JsonToIntRGBColor(Json.Value v)
	{
		if (v.IsArray)
		{
			return new IntRGBColor(v[0].AsInt, v[1].AsInt, v[2].AsInt, v.Size > 3 ? v[3].AsInt : 255);
		}
		return new IntRGBColor(v["R"].AsInt, v["G"].AsInt, v["B"].AsInt, v["A"].IsNull ? 255 : v["A"].AsInt);
	}
}
