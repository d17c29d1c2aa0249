/// <summary>
/// Defines a synergy. Its setup runs the base setup and then caches the name and the Unique flag
/// from the JSON record.
/// </summary>
public class SynergyPrototype : Prototype
{
  public string Name
  {
    get
    {
      return this._name;
    }
  }

  public bool Unique
  {
    get
    {
      return this._unique;
    }
  }

  protected override void OnSetup()
  {
    base.OnSetup();
    this._name = this._data["Name"].AsString;
    this._unique = this._data["Unique"].AsBoolean;
  }

  private string _name;
  private bool _unique;
}
