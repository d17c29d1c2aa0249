/// <summary>
/// Names of the versions the server hands out in GetTransactionBuildVersion; they are also the
/// keys under which the app keeps them.
/// </summary>
public static class Versions
{
	public static readonly string AssetVersion = "AssetVersion";
	public static readonly string DataVersion = "DataVersion";
	public static readonly string TransactionVersion = "TransactionVersion";
	public static readonly string PlatformVersion = "PlatformVersion";
}
