using System;

/// <summary>
/// Names the legacy show options of UIManager.Show; the tendril system reads only Overlay from
/// them.
/// </summary>
public class UIGroupStack
{
	/// <summary>
	/// How a shown screen joins the stack. Parsed by name from "uiflags" in UI URLs, joined with
	/// '+'.
	/// </summary>
	[Flags]
	public enum ShowFlag
	{
		None = 0,
		/// <summary>The screen joins the group already on top instead of starting its own.</summary>
		Overlay = 1,
		NewGroup = 2,
	}
}
