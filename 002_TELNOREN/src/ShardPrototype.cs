/// <summary>
/// Loads a shard from the Shard data source, copying the name, sprite names, sprite atlas and
/// description into fields in OnSetup. Every value, including name and description, is passed
/// through GetNullableLowercasedString. The attributes validate name and description as localized
/// strings and the two sprite names as asset manifest entries.
/// </summary>
[DataSource( "Shard", "/../ProtoDBData/Shard" )]
[ValidateLocStringElement( "Shard", "name", false )]
[ValidateLocStringElement( "Shard", "description", false )]
[ValidateAssetManifestElement( "spriteName", false )]
[ValidateAssetManifestElement( "ascendedSpriteName", false )]
public class ShardPrototype : Prototype
{
  public string Name
  {
    get
    {
      return _name;
    }
  }

  public string SpriteName
  {
    get
    {
      return _spriteName;
    }
  }

  public string AscendedSpriteName
  {
    get
    {
      return _ascendedSpriteName;
    }
  }

  public string SpriteAtlas
  {
    get
    {
      return _spriteAtlas;
    }
  }

  public string Description
  {
    get
    {
      return _description;
    }
  }

  protected override void OnSetup()
  {
    _name = FrameworkHelpers.GetNullableLowercasedString( _data["name"].AsString );
    _spriteName = FrameworkHelpers.GetNullableLowercasedString( _data["spriteName"].AsString );
    _ascendedSpriteName = FrameworkHelpers.GetNullableLowercasedString( _data["ascendedSpriteName"].AsString );
    _spriteAtlas = FrameworkHelpers.GetNullableLowercasedString( _data["spriteAtlas"].AsString );
    _description = FrameworkHelpers.GetNullableLowercasedString( _data["description"].AsString );
  }

  private string _name;
  private string _spriteName;
  private string _ascendedSpriteName;
  private string _spriteAtlas;
  private string _description;
}
