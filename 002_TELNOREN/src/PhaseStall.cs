using UnityEngine;

/// <summary>
/// This phase exists for debugging race conditions, and otherwise does nothing.
/// </summary>
public class PhaseStall : Phase
{
    public PhaseStall()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
    }

    public override void Teardown(BaseApp hostApp)
    {
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        // Never finishes, so the boot stays in this phase.
        return Phase.PhaseResponse.Normal;
    }
}
