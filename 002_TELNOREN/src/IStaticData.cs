/*
 * Static data that is set up, reloaded from a JSON root, and torn down.
 */
using Json;

public interface IStaticData
{
	void Setup();

	void ReloadData(Value jsonRoot);

	void Teardown();
}
