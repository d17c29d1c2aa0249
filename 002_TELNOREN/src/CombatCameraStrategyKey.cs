/// <summary>
/// Keys that name combat camera strategies. None is 0.
/// </summary>
public enum CombatCameraStrategyKey
{
	None,
	Drift,
	FreeRoam,
	Offset,
	Procedural,
	User,
	WatchtowerUserControl,
	WatchtowerSecurityCam,
	Zoom,
	Tactical,
	Dolly
}
