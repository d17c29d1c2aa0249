/*
 * Loads a map definition from the Map data source. OnSetup copies the name, root and boss node
 * ids, background asset, spacing and end-of-map text from the JSON record into fields. It also
 * converts the Nodes and Dependencies objects into dictionaries of MapNode and MapNodeDependency.
 * The attributes declare validation rules for the source data, such as localized Name and
 * Description strings and each node's Type being a MapNodeType. GetAllBattleIds and MapTreeNode
 * read those dictionaries, so they rely on OnSetup having run.
 */
using System;
using Json;
using System.Collections.Generic;

[DataSource("Map", "/../ProtoDBData/Map")]
[ValidationJsonInitializer("Setup")]
[ValidateLocStringElement("Maps", "Name", false)]
[ValidateLocStringElement("Maps", "Description", true)]
[ValidateBoolean("Dependencies/Node*/AllRequired", false)]
[ValidateEnum(typeof(MapNodeType), "Nodes/Node*/Type", false)]
public class MapPrototype : Prototype
{
  public string Name
  {
    get
    {
      return this._name;
    }
  }

  public string RootNode
  {
    get
    {
      return this._rootNode;
    }
  }

  public string BossNode
  {
    get
    {
      return this._bossNode;
    }
  }

  public string MapBackground
  {
    get
    {
      return this._mapBackground;
    }
  }

  public int Spacing
  {
    get
    {
      return this._spacing;
    }
  }

  public Dictionary<string, MapNode> Nodes
  {
    get
    {
      return this._nodes;
    }
  }

  public Dictionary<string, MapNodeDependency> Dependencies
  {
    get
    {
      return this._dependencies;
    }
  }

  public string EndOfMapText
  {
    get
    {
      return this._endOfMapText;
    }
  }

  protected override void OnSetup()
  {
    this._name = this._data["Name"].AsString;
    this._rootNode = this._data["RootNode"].AsString;
    this._bossNode = this._data["BossNode"].AsString;
    this._mapBackground = this._data["BackgroundAsset"].AsString;
    this._spacing = this._data["Spacing"].AsInt;
    this._endOfMapText = this._data["EndOfMapText"].AsString;
    Value _data1 = this._data["Nodes"];
    Value _data2 = this._data["Dependencies"];
    this._nodes = Converter.AsObjectDictionary<MapNode>(_data1, new Converter<Value, MapNode>(MapNode.ConvertFromJson));
    this._dependencies = Converter.AsObjectDictionary<MapNodeDependency>(_data2, new Converter<Value, MapNodeDependency>(MapNodeDependency.ConvertFromJson));
  }

  /// <summary>
  /// Gathers the Battles list of every node, in dictionary enumeration order. The lists are
  /// concatenated without removing duplicates, so an id used by two nodes appears twice.
  /// </summary>
  public static List<string> GetAllBattleIds(MapPrototype map)
  {
    List<string> battleIds = new List<string>();
    foreach (KeyValuePair<string, MapNode> node in map.Nodes)
      battleIds.AddRange((IEnumerable<string>) node.Value.Battles);
    return battleIds;
  }

  private Dictionary<string, MapNode> _nodes;
  private Dictionary<string, MapNodeDependency> _dependencies;
  private string _name;
  private string _rootNode;
  private string _bossNode;
  private string _mapBackground;
  private int _spacing;
  private string _endOfMapText;
}
