/*
 * When clicked, queues the event that asks for the missions UI to be shown.
 */
using UnityEngine;

public class MissionsTerminalController : MonoBehaviour
{
	public MissionsTerminalController ()
	{
	}

	public void OnClick()
	{
		RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(MissionsUC.ShowMissionsEventName));
	}
}
