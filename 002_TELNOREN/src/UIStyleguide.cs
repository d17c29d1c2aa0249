/// <summary>
/// The text colours of the UI style guide.
/// </summary>
public static class UIStyleguide
{
	public static readonly IntRGBColor TitleColor = new IntRGBColor(255, 214, 102, 255);
	public static readonly IntRGBColor SubDescriptionColor = new IntRGBColor(160, 196, 222, 255);
	public static readonly IntRGBColor SpecialTextColor = new IntRGBColor(255, 120, 40, 255);
	/// <summary>
	/// Dark brown text for gold buttons; the invalid colour below is a near-white grey instead, and
	/// all five colours pass 255 as their last value.
	/// </summary>
	public static readonly IntRGBColor GoldButtonFontColor = new IntRGBColor(74, 44, 6, 255);
	public static readonly IntRGBColor GoldButtonInvalidFontColor = new IntRGBColor(235, 235, 235, 255);
}
