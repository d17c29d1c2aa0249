/// <summary>
/// Holds an XP item prototype id and a select flag, true by default.
/// </summary>
public class XpReadyParams
{
	public string xpProtoID;
	public bool select = true;
};
