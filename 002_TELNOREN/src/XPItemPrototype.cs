/// <summary>
/// Defines an XP item. OnSetup runs the base setup and caches the name, description, icon, rank and
/// the DamageType converted with AsEnum. XPValue, XPSCRatio and DamageTypeBonus are read from the
/// JSON record each time they are accessed.
/// </summary>
public class XPItemPrototype : Prototype
{
  public string Name
  {
    get
    {
      return this._name;
    }
  }

  public string Description
  {
    get
    {
      return this._description;
    }
  }

  public string Icon
  {
    get
    {
      return this._icon;
    }
  }

  public long XPValue
  {
    get
    {
      return this._data["XPValue"].AsLong;
    }
  }

	public float XPSCRatio
  {
    get
    {
      return this._data["XPSCRatio"].AsFloat;
    }
  }

  public BattleManager.DamageType DamageType
  {
    get
    {
      return this._damageType;
    }
  }

  public float DamageTypeBonus
  {
    get
    {
      return this._data["DamageTypeBonus"].AsFloat;
    }
  }

  public int Rank
  {
    get
    {
      return this._rank;
    }
  }

  protected override void OnSetup()
  {
    base.OnSetup();
    this._name = this._data["Name"].AsString;
    this._description = this._data["Description"].AsString;
    this._icon = this._data["Icon"].AsString;
    this._rank = this._data["Rank"].AsInt;
    // Stored as a BattleManager.DamageType, so the data's DamageType value has to convert to that
    // enum.
    this._damageType = Prototype.AsEnum<BattleManager.DamageType>(this._data["DamageType"]);
  }

  private string _name;
  private string _description;
  private string _icon;
  private BattleManager.DamageType _damageType;
  private int _rank;
}
