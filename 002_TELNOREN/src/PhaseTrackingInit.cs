/// <summary>
/// Startup phase that stamps version info on the tracking manager and then finishes on its first
/// frame.
/// </summary>
public class PhaseTrackingInit : Phase
{
	public PhaseTrackingInit()
	{
	}

	// Called once this phase begins.
	public override void Setup(BaseApp hostApp)
	{
		RalveRen ralveRen = hostApp as RalveRen;
		TrackingManager tm = ralveRen.GetTrackingManager();
		// Versions are set before the first GlobalTrack so that event carries them.
		tm.SetTransactionVersion(ralveRen.GetVersion(Versions.TransactionVersion));
		tm.SetPlatformVersion(ralveRen.GetVersion(Versions.PlatformVersion));
		tm.GlobalTrack("PhaseGameInit", 1, "Start");
	}
	
	public override void Teardown(BaseApp hostApp)
	{
	}

	// Called every frame that this phase is active.
	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return Phase.PhaseResponse.Finished;
	}
}
