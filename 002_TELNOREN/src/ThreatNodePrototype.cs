/*
 * Describes a threat node. Its id is the prototype id, and its name, position and BonusType are
 * read from the JSON record on each access. OnSetup converts the ThreatPool object into a
 * dictionary of Threat entries, which GetThreatById looks up.
 */
using System;
using System.Collections.Generic;
using Json;

public class ThreatNodePrototype : Prototype
{
  public ThreatNodePrototype()
  {
  }

  public String ID
  {
    get { return ProtoID; }
  }

  public String Name
  {
    get { return this._data["Name"].AsString; }
  }

  public float xPosition
  {
    get { return _data["xPosition"].AsFloat; }
  }

  public float yPosition
  {
    get { return _data["yPosition"].AsFloat; }
  }

  public BonusType Type
  {
    // Converted from the data on every read rather than cached.
    get { return Converter.AsEnum<BonusType>( this._data["Type"] ); }
  }

  protected override void OnSetup()
  {
    this._threats = Converter.AsObjectDictionary<Threat>( this._data["ThreatPool"], Threat.FromJson );
  }

  public enum BonusType
  {
    None, // NONE must always be first.
    HeroNode,
    VillainNode,
    MysticNode,
    EnergyNode,
    PhysicalNode,
  };

  public class Threat
  {
    public static Threat FromJson( Json.Value v )
    {
      return new Threat()
      {
        ID = v["ID"].AsString,
        Description = v["Description"].AsString,
        ScriptedBattleID = v["ScriptedBattleID"].AsString
      };
    }

    public Threat()
    {
    }
    public String ID { get; private set; }
    public String Description { get; private set; }
    public String ScriptedBattleID { get; private set; }
  }

  /// <summary>
  /// Returns null when OnSetup has not built the pool or when the id is not in it.
  /// </summary>
  public Threat GetThreatById( string id )
  {
    Threat result = null;
    if ( this._threats != null )
    {
      this._threats.TryGetValue( id, out result );
    }
    return result;
  }

  private Dictionary<string, Threat> _threats;
}
