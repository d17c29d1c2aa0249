/// <summary>
/// Object tags the code looks objects up by.
/// </summary>
public static class Tags
{
	public static readonly string mainCamera = "MainCamera";
	public static readonly string staticGeo = "StaticGeo";
}
