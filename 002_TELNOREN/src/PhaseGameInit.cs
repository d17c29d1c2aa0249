/// <summary>
/// Shows the FPS counter when entered and reports Finished on its first update, so the sequence
/// passes straight on.
/// </summary>
public class PhaseGameInit : Phase
{
    public PhaseGameInit()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        RalveRen app = hostApp as RalveRen;
        app.ShowFPSCounter();
    }

    public override void Teardown(BaseApp hostApp)
    {
    }
    
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return Phase.PhaseResponse.Finished;
    }
}
