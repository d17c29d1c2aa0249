/// <summary>
/// Exposes one static, writable integer, set to 12, that any code can read or change.
/// </summary>
public class AssetVersion
{
	public static int globalAssetVersion = 12;
}
