/// <summary>
/// Defines a stat. OnSetup runs the base setup and then caches the name, abbreviation and
/// description, whether the stat is an integer, and its power score offset and multiplier. It also
/// caches the HeroStat it corresponds to, converted with Prototype.AsEnum.
/// </summary>
public class StatPrototype : Prototype
{
  public string Name
  {
    get
    {
      return this._name;
    }
  }

  public string Abbreviation
  {
    get
    {
      return this._abbreviation;
    }
  }

  public string Description
  {
    get
    {
      return this._description;
    }
  }

  public HeroStat HeroStat
  {
    get
    {
      return this._heroStat;
    }
  }

  public bool IsInteger
  {
    get
    {
      return this._isInteger;
    }
  }

  public float PowerScoreOffset
  {
    get
    {
      return this._powerScoreOffset;
    }
  }

  public float PowerScoreMultiplier
  {
    get
    {
      return this._powerScoreMultiplier;
    }
  }

  protected override void OnSetup()
  {
    base.OnSetup();
    this._name = this._data["Name"].AsString;
    this._abbreviation = this._data["Abbreviation"].AsString;
    this._description = this._data["Description"].AsString;
    this._heroStat = Prototype.AsEnum<HeroStat>(this._data["HeroStat"]);
    this._isInteger = this._data["IsInteger"].AsBoolean;
    // Offset and multiplier are only stored here; no power score is computed in this class.
    this._powerScoreOffset = this._data["PowerScoreOffset"].AsFloat;
    this._powerScoreMultiplier = this._data["PowerScoreMultiplier"].AsFloat;
  }

  private string _name;
  private string _abbreviation;
  private string _description;
  private HeroStat _heroStat;
  private bool _isInteger;
  private float _powerScoreOffset;
  private float _powerScoreMultiplier;
}
