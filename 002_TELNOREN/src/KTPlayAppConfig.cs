/// <summary>
/// Holds iOS and Android app key and secret strings, which Parse reads from the JSON fields of the
/// same names.
/// </summary>
public class KTPlayAppConfig 
{
	public string iOSAppKey;
	public string iOSAppSecret;
	public string AndroidAppKey;
	public string AndroidAppSecret;

	public static KTPlayAppConfig Parse(Json.Value v)
	{
		KTPlayAppConfig retVal = new KTPlayAppConfig()
		{
			iOSAppKey = v["iOSAppKey"].AsString,
			iOSAppSecret = v["iOSAppSecret"].AsString,
			AndroidAppKey = v["AndroidAppKey"].AsString,
			AndroidAppSecret = v["AndroidAppSecret"].AsString
		};

		return retVal;
	}
}
