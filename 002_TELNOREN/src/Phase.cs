/// <summary>
/// Setup and Teardown bracket the phase's life, and Update's response tells the host whether to
/// keep running it, finish it or abort.
/// </summary>
public abstract class Phase : IManagedLifespan
{
    #region Public types

    public enum PhaseResponse
    {
        Normal,
        Finished,
        Abort
    }

    #endregion Public types

    #region Public methods
    public virtual void OnApplicationPause(bool paused)
    {
    }

    #endregion Public methods

    #region Abstract and virtual methods

    /// <summary>
    /// Setup the instance for usage, similar to a constructor.
    /// </summary>
    public abstract void Setup(BaseApp hostApp);

    /// <summary>
    /// Tear down the instance, similar to a destructor.
    /// </summary>
    public abstract void Teardown(BaseApp hostApp);

    /// <summary>
    /// Called every frame by the main application to let the phase run its updates.
    /// </summary>
    public abstract PhaseResponse Update(BaseApp hostApp);

    #endregion Abstract and virtual methods
}
