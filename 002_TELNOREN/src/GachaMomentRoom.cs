/*
 * Gacha room whose entry coroutine snaps the camera to its node and plays the open sound. When the
 * snap finishes it staggers two VFX groups: the first turns on, the second turns on 1.3 s later,
 * and the first turns off 0.7 s after that. Requirements always count as met, there is no level
 * requirement, and the cost list is null.
 */
using System.Collections;
using UnityEngine;

public class GachaMomentRoom : WatchtowerRoom, IEventListener
{
	public static readonly string RoomName = "GachaMomentRoom";

	public static readonly string RoomEnterComplete = "GachaRoomEnterComplete";

	public GameObject RoomVFX1;

	public GameObject RoomVFX2;

	public Vector3 iPadOffset = Vector3.zero;

	protected override void OnRoomEntered()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(RoomEnterComplete, null));
	}

	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		bool cameraSnapDone = false;
		_state.SnapToCameraNode(cameraNode, delegate
		{
			cameraSnapDone = true;
		});
		_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.GachaOpen.ToString()));
		// Polls once per frame until the snap callback sets the flag.
		while (!cameraSnapDone)
		{
			yield return null;
		}
		// Both groups are switched off first so that the next activation turns children on from an
		// inactive state.
		SetVFXActive(RoomVFX1, active: false);
		SetVFXActive(RoomVFX2, active: false);
		SetVFXActive(RoomVFX1, active: true);
		yield return TimeCache.WaitForSeconds(1.3f);
		SetVFXActive(RoomVFX2, active: true);
		yield return TimeCache.WaitForSeconds(0.7f);
		SetVFXActive(RoomVFX1, active: false);
	}

	/// <summary>
	/// The root is always activated; only the children take the flag, so "off" leaves an active
	/// root with inactive children.
	/// </summary>
	private void SetVFXActive(GameObject vfx, bool active)
	{
		vfx.SetActive(true);
		for (int i = 0; i < vfx.transform.childCount; i++)
		{
			vfx.transform.GetChild(i).gameObject.SetActive(active);
		}
	}

	public override RequirementState PlayerMeetsRoomRequirements()
	{
		return RequirementState.Met;
	}

	public override int PlayerLevelRequirement()
	{
		return ROOM_HAS_NO_LEVEL_REQUIREMENT;
	}

	public override System.Collections.Generic.List<Currency> CostRequirement()
	{
		return null;
	}
}
