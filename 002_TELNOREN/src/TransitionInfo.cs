using System;

/// <summary>
/// What a state switch asks of the loading screen: the scene to load, the state to enter, an
/// optional UI screen to show afterwards, and a callback run once the scene is in.
/// </summary>
public class TransitionInfo
{
	#region Public fields

	public string NextSceneID;
	public IGameState NextState;
	public string NextUIScreenID;
	public object NextUIScreenParam;
	public int NextUIScreenLayer;
	public Action OnTransitionComplete;

	#endregion

	public TransitionInfo(string nextSceneID, IGameState nextState)
	{
		NextSceneID = nextSceneID;
		NextState = nextState;
	}
}
