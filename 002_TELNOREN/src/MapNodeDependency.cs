using System;
using Json;

/// <summary>
/// What unlocks a map node ("Dependencies/&lt;nodeId&gt;" in MapPrototype): the nodes that must be
/// completed first (all of them when AllRequired, otherwise any one), and a least number of
/// battles completed anywhere. A node with no dependencies is open from the start.
/// </summary>
public class MapNodeDependency
{
	#region Private fields

	private string[] _dependencies = new string[0];
	private bool _allRequired;
	private int _battlesRequired;

	#endregion

	#region Properties

	/// <summary>
	/// Ids of the nodes this node waits on; never null.
	/// </summary>
	public string[] Dependencies { get { return _dependencies; } }

	public bool AllRequired { get { return _allRequired; } }

	public int BattlesRequired { get { return _battlesRequired; } }

	#endregion

	/// <summary>
	/// Reads "Dependencies" (array of node ids), "AllRequired" (false when absent) and
	/// "BattlesRequired" (0 when absent).
	/// </summary>
	public static MapNodeDependency ConvertFromJson(Value data)
	{
		MapNodeDependency dependency = new MapNodeDependency();
		dependency._dependencies = Json.Converter.AsStringArray(data["Dependencies"]) ?? new string[0];
		dependency._allRequired = data["AllRequired"].AsBoolean;
		dependency._battlesRequired = data["BattlesRequired"].AsInt;
		return dependency;
	}
}
