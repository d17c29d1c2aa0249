/// <summary>
/// A boot phase that finishes immediately.
/// </summary>
public class PhaseReadVersionedFiles : Phase
{
    public PhaseReadVersionedFiles()
        : base()
    {
    }

    //--------------------------------------------------------------
    public override void Setup(BaseApp hostApp)
    {
    }

    public override void Teardown(BaseApp hostApp)
    {
    }

    /// <summary>
    /// Update finishes on its first call, and Setup and Teardown do nothing, so the phase passes
    /// straight through.
    /// </summary>
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return Phase.PhaseResponse.Finished;
    }
}
