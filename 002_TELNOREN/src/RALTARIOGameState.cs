/// <summary>
/// Base for game states. Setup hands in the app, which subclasses reach through App until Teardown
/// clears it. Subclasses supply a name and entry and exit handlers, and can add per-frame hooks and
/// a settable SceneID.
/// </summary>
public abstract class RALTARIOGameState : IGameState {
    public abstract string Name { get; }

    private RalveRen _app;
    public abstract void OnStateEntered(object param);
    public abstract void OnStateExited();

    protected RalveRen App { get { return _app; } }
    
    public virtual string SceneID { get; set; }

    public void Setup(RalveRen app) {
        _app = app;
    }

    public void Teardown() {
        _app = null;
    }

	public virtual void OnUpdate() {
	}

	public virtual void OnLateUpdate() {
	}

	protected static T FindObjectOfType<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	protected static T[] FindObjectsOfType<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }
}
