/*
 * When clicked in the watchtower with no room open, records a heroes navigation and opens the hero
 * library for the current profile.
 */
using UnityEngine;

public class HeroPedestalController : MonoBehaviour
{
	public HeroPedestalController ()
	{
	}

	public void OnClick()
	{
		RalveRen app = RalveRen.Instance;
		if (app == null)
		{
			return;
		}

		WatchtowerState towerState = app.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (string.IsNullOrEmpty (towerState.GetActiveRoomName ()))
		{
			// Hero Lib
			app.GetTrackingManager ().TrackUINavigationEntered ("game", "heroes");
			HeroLibraryHub.Show (app.GetProfile ());
		}
	}
}
