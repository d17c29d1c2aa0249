/// <summary>
/// Asset handle whose only operation is Release.
/// </summary>
public interface IAssetHandle
{
	void Release();
}
