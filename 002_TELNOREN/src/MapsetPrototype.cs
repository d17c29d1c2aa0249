/// <summary>
/// Reads a mapset's normal and hard map ids from the Campaign data source. Each id is stored in the
/// form FrameworkHelpers.GetNullableLowercasedString returns.
/// </summary>
[DataSource("Campaign", "/../ProtoDBData/Mapset")]
public class MapsetPrototype : Prototype
{
  public string NormalMapId
  {
    get
    {
      return this._normalMapId;
    }
  }

	public string HardMapId
	{
		get
		{
			return this._hardMapId;
		}
	}

	protected override void OnSetup()
	{
		this._normalMapId = FrameworkHelpers.GetNullableLowercasedString(this._data["NormalMapId"].AsString);
		this._hardMapId = FrameworkHelpers.GetNullableLowercasedString(this._data["HardMapId"].AsString);
	}

	private string _normalMapId;
	private string _hardMapId;
}
