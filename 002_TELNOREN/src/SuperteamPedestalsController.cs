/*
 * When clicked in the watchtower with no room open, records a superteam navigation and goes to the
 * superteam UI.
 */
using UnityEngine;

public class SuperteamPedestalsController : MonoBehaviour
{
    public SuperteamPedestalsController ()
	{
	}

	public void OnClick()
	{
		WatchtowerState towerState = RalveRen.Instance.GetGameStateManager().GetCurrentState() as WatchtowerState;
		if (string.IsNullOrEmpty (towerState.GetActiveRoomName ()))
		{
			RalveRen.Instance.GetTrackingManager().TrackUINavigationEntered("game", "superteam");
			towerState.GoToUI(SuperteamUI2Controller.UIKey, null, false, null, true);
		}
	}
}
