/// <summary>
/// Game state with a name and a scene ID. It is entered with a parameter and exited, and has
/// OnUpdate and OnLateUpdate hooks.
/// </summary>
public interface IGameState
{
	string Name
	{
		get;
	}

	string SceneID
	{
		get;
	}

	void OnStateEntered(object param);

	void OnStateExited();

	void OnUpdate();

	void OnLateUpdate();
}
