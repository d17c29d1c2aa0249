/// <summary>
/// Defines a material record. OnSetup caches the name (taken from the NameID key), the description
/// and the icon, while MaxRank is read from the JSON data on each access.
/// </summary>
public class MaterialPrototype : Prototype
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

  public int MaxRank
  {
    get
    {
      return this._data["MaxRank"].AsInt;
    }
  }

  protected override void OnSetup()
  {
    this._name = this._data["NameID"].AsString;
    this._description = this._data["Description"].AsString;
    this._icon = this._data["Icon"].AsString;
  }

  private string _name;
  private string _description;
  private string _icon;
}
