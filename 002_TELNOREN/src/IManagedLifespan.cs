/// <summary>
/// Object that is set up and torn down with its host BaseApp.
/// </summary>
public interface IManagedLifespan
{
	void Setup(BaseApp hostApp);

	void Teardown(BaseApp hostApp);
}
