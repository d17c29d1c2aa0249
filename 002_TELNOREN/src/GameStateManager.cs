using UnityEngine;
using System.Collections.Generic;

/*
 * GameStateManager.cs
 *
 * This class is the node in the state graph/wheel that is responsible for switching the current game state.
 * You will need to configure it in the editor prior to running the application.
 */
public class GameStateManager  {

	private IGameState _currentState;


	private Dictionary<string, IGameState> _states = new Dictionary<string, IGameState>();
	/// <summary>
	/// True until the first scene-changing switch since Setup. That switch overrides the app's next
	/// transition instead of triggering a new one.
	/// </summary>
	private bool _first = true;

	BaseApp _app;

	/// <summary>
	/// Registers the game state.
	/// </summary>
	/// <param name="gameState">The game state.</param>
	void RegisterGameState(IGameState gameState)
	{
		// Dictionary.Add throws on a duplicate name, so every registered state needs a unique
		// Name.
		_states.Add(gameState.Name, gameState);
	}


	/// <summary>
	/// Gets the state.
	/// </summary>
	/// <param name="name">The registration name of the state.</param>
	/// <returns>The IGameState.</returns>
	public IGameState GetState(string name)
	{
		IGameState state;
		_states.TryGetValue(name, out state);
		return state;
	}

	public T GetState<T>(string name) where T:IGameState
	{
		IGameState state;
		_states.TryGetValue(name, out state);
		// Returns the default of T when the name is missing. A registered state of another type
		// throws InvalidCastException.
		return (T)state;
	}

	public IGameState GetCurrentState()
	{
		return _currentState;
	}

	/// <summary>
	/// Switches to state.
	/// </summary>
	/// <param name="name">The name of the registered state to transition to.</param>
	public void SwitchToState(string name, object param = null, bool forceTransition = false)
	{
		LoggingManager.Log("Switching state to: "+name);
		DebugUtils.Assert(name != null, "name cannot be null!");

		IGameState state;
		if (!_states.TryGetValue(name, out state))
		{
			Debug.LogWarning("State not found: "+name);
			return;
		}

		// Re-entering the current state is ignored, even when forceTransition is true.
		if (_currentState == state)
		{
			Debug.LogWarning("Trying to re-enter the current state to next: "+name);
			return;
		}

		// The old state exits before the transition starts. Until OnTransitionComplete runs, there
		// is no current state, so OnUpdate does nothing.
		if (_currentState != null)
		{
			_currentState.OnStateExited();
			_currentState = null;
		}

		// A transition is used only when it is forced or when the state names a scene different
		// from the app's current one. Otherwise the new state is entered at once. A forced
		// transition may carry a null or empty SceneID.
		if (forceTransition || (!string.IsNullOrEmpty(state.SceneID) && _app.CurrentSceneID != state.SceneID)) {

			TransitionInfo tinfo = new TransitionInfo(state.SceneID, state);

			tinfo.OnTransitionComplete = delegate {
				_currentState = tinfo.NextState;
				_currentState.OnStateEntered(param);
			};

			if (_first)
			{
				_app.OverrideNextTransition(tinfo);
				_first = false;
			}
			else
			{
				_app.TriggerTransition(tinfo);
			}



		}
		else
		{
			_currentState = state;
			_currentState.OnStateEntered(param);
		}

	}


	/// <summary>
	/// Setups by registering adding the states to the internal registry.
	/// </summary>
	/// <param name="gameStates">The game states to register.</param>
	public void Setup<T>(BaseApp app, List<T> gameStates) where T:IGameState
	{
		_app = app;

		_first = true;

		for (int i = 0, c = gameStates.Count; i < c; i++)
		{
			// Registration goes through RegisterGameState, so a duplicate name in the list throws
			// partway through the loop.
			IGameState gameState = (IGameState)gameStates[i];
			RegisterGameState(gameState);
		}
	}

	public void OnUpdate()
	{
		if (_currentState != null)
		{
			_currentState.OnUpdate();
		}
	}

	public void OnLateUpdate ()
	{
		if (_currentState != null) {
			_currentState.OnLateUpdate ();
		}
	}

	public void Teardown()
	{
		if (_currentState != null)
		{
			_currentState.OnStateExited();
			_currentState = null;
		}

		_states.Clear();
		_app = null;
	}
}
