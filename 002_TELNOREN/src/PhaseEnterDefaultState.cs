/*
 * Decides where the app goes once loading ends: into the FTUE flow if it takes the InitPhase
 * event, otherwise the default state unless a transition with a next state is already queued.
 * Finishes on its first update.
 */
using UnityEngine;

public class PhaseEnterDefaultState : Phase
{
    public PhaseEnterDefaultState()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        RalveRen raltario = hostApp as RalveRen;
		FTUEManager FTUE = raltario.GetFTUEManager();
		bool InFTUE = FTUE.TriggerEvent("InitPhase", null);
        if(InFTUE)
        {
            raltario.GetTrackingManager().TrackFTUEStart();
        }
		else if (raltario.GetNextTransition() == null || raltario.GetNextTransition().NextState == null)
        {
            raltario.SwitchToDefaultState();
        }
	}

    public override void Teardown(BaseApp hostApp)
    {
    }
    
    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return Phase.PhaseResponse.Finished;
    }
}
