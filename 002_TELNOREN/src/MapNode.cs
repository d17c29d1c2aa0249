using System;
using Json;
using UnityEngine;

/// <summary>
/// One node of a map record ("Nodes/&lt;nodeId&gt;" in MapPrototype): its kind, the battles played
/// on it in order (the first is the normal battle, the second the hard one), where it sits on the
/// map, and what it gives.
/// </summary>
public class MapNode
{
	#region Private fields

	private string _name;
	private string _description;
	private MapNodeType _type;
	private string[] _battles = new string[0];
	private Vector2 _position;
	private int _xp;
	private string _captureLootTable;
	private string _restorationLootTable;
	private bool _hidden;
	private bool _miniBoss;
	private string _dioramaPrefab;

	#endregion

	#region Properties

	/// <summary>
	/// Localization key of the node title.
	/// </summary>
	public string Name { get { return _name; } }

	/// <summary>
	/// Localization key of the node description.
	/// </summary>
	public string Description { get { return _description; } }

	public MapNodeType Type { get { return _type; } }

	/// <summary>
	/// Scripted battle ids; never null, may be empty.
	/// </summary>
	public string[] Battles { get { return _battles; } }

	/// <summary>
	/// Place on the map: x across (negative to the left of the map centre), y along the map.
	/// </summary>
	public Vector2 Position { get { return _position; } }

	public int XP { get { return _xp; } }

	public string CaptureLootTable { get { return _captureLootTable; } }

	public string RestorationLootTable { get { return _restorationLootTable; } }

	/// <summary>
	/// A hidden node is played but never shown on the map.
	/// </summary>
	public bool Hidden { get { return _hidden; } }

	public bool MiniBoss { get { return _miniBoss; } }

	#endregion

	/// <summary>
	/// Reads a node record: "Name", "Description", "Type" (a MapNodeType name, PvE when absent),
	/// "Battles" (array of ids), "Position" ({"x", "y"} or [x, y]), "XP", "CaptureLootTable",
	/// "RestorationLootTable", "Hidden", "MiniBoss" and an optional "DioramaPrefab".
	/// </summary>
	public static MapNode ConvertFromJson(Value data)
	{
		MapNode node = new MapNode();
		node._name = data["Name"].AsString;
		node._description = data["Description"].AsString;
		node._type = data["Type"].IsNull ? MapNodeType.PvE : Json.Converter.AsEnum<MapNodeType>(data["Type"]);
		string[] battles = Json.Converter.AsStringArray(data["Battles"]) ?? new string[0];
		// Battle ids are kept lowercase, as the prototype ids they name.
		node._battles = Array.ConvertAll(battles, FrameworkHelpers.GetNullableLowercasedString);
		Value position = data["Position"];
		if (position.IsArray)
		{
			node._position = new Vector2(position[0].AsFloat, position[1].AsFloat);
		}
		else
		{
			node._position = new Vector2(position["x"].AsFloat, position["y"].AsFloat);
		}
		node._xp = data["XP"].AsInt;
		node._captureLootTable = data["CaptureLootTable"].AsString;
		node._restorationLootTable = data["RestorationLootTable"].AsString;
		node._hidden = data["Hidden"].AsBoolean;
		node._miniBoss = data["MiniBoss"].AsBoolean;
		node._dioramaPrefab = data["DioramaPrefab"].AsString;
		return node;
	}

	/// <summary>
	/// The diorama shown on the node: the node's own prefab when the record names one, otherwise
	/// the arena prefab of its first battle (the PvP variant for a PvP node, falling back to the
	/// plain one). Null when neither is known.
	/// </summary>
	public string GetDioramaPrefabName(ProtoDBManager protoDB, bool isPvP)
	{
		if (!string.IsNullOrEmpty(_dioramaPrefab))
		{
			return _dioramaPrefab;
		}
		if (protoDB == null || _battles.Length == 0)
		{
			return null;
		}

		ScriptedBattlePrototype battle = protoDB.GetPrototype<ScriptedBattlePrototype>(_battles[0]);
		if (battle == null)
		{
			return null;
		}
		ArenaPrototype arena = protoDB.GetPrototype<ArenaPrototype>(battle.Arena);
		if (arena == null)
		{
			return null;
		}
		if (isPvP && !string.IsNullOrEmpty(arena.DioramaPvPPrefab))
		{
			return arena.DioramaPvPPrefab;
		}
		return arena.DioramaPrefab;
	}
}
