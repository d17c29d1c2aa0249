// Stand-in for the NGUI plug-in: UILabel, a widget that shows a text with its font settings and effects.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	public int fontSize = 16;
	public Font trueTypeFont;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Crispness keepCrispWhenShrunk = Crispness.OnDesktop;
	public Overflow overflowMethod = Overflow.ShrinkContent;

	string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>No glyphs are laid out here, so no link is found under a point.</summary>
	public string GetUrlAtPosition(Vector3 worldPos) { return null; }

	/// <summary>Fits the text into the label; with no font metrics the whole text fits as it is.</summary>
	public bool Wrap(string text, out string final)
	{
		final = text ?? "";
		return true;
	}
}
