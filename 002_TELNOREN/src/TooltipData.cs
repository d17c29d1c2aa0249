using System.Collections.Generic;

/// <summary>
/// What a long-press tooltip shows. toolTipPrefabName picks the tooltip (empty for the default
/// one); the other fields are read by the tooltip that is picked.
/// </summary>
public class TooltipData
{
	public string toolTipPrefabName;
	public string title;
	/// <summary>Lines of body text, top to bottom.</summary>
	public List<string> text = new List<string>();
	/// <summary>What the icon shows ("Currency", ...) and which one.</summary>
	public string iconType;
	public string iconID;
	public long amount;
	/// <summary>For character tooltips: the character's prototype id.</summary>
	public string characterProtoId;
}
