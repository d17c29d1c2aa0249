/*
 * Turns a hero picker item into a live drag under NGUI. OnSpawn starts the drag at once, and
 * OnDragDropStart lifts the object above the team panel and pauses paging on the superteam screen.
 * On release the drop goes to that screen; if the screen exits first, the exit task registered at
 * drag start tears the object down instead. Both routes end in Cleanup, which unregisters the exit
 * task and destroys the object.
 */
using UnityEngine;

public class SuperteamDragDropHero : UIDragDropItem
{
	public void OnSpawn(string characterID)
	{
		// Marks the item as dragging and runs Start by hand so the drag begins as soon as the
		// object is spawned, not on a later press.
		mDragging = true;
		Start();
		HeroPickerItemController component = base.gameObject.GetComponent<HeroPickerItemController>();
		if (component != null)
		{
			CharacterInstance characterById = CharacterManager.GetCharacterById(GetCharacterID(), RalveRen.Instance.GetProfile().CharacterManager.OwnedCharacters);
			component.Setup(base.gameObject, characterById, false, false, true);
		}
		OnDragDropStart();
	}

	private string GetCharacterID()
	{
		return GetComponentInChildren<HeroPickerItemController>().characterID;
	}

	protected override void OnDragDropStart()
	{
		base.OnDragDropStart();
		base.gameObject.transform.rotation = Quaternion.identity;
		base.transform.parent = UICamera.currentCamera.transform;
		SuperteamUI2Controller superteamUI2Controller = Object.FindObjectOfType<SuperteamUI2Controller>();
		if (superteamUI2Controller != null)
		{
			UIPanel teamPanel = superteamUI2Controller.gameObject.GetComponentInChildren<UIPanel>();
			// Adding 100000 to the team panel's depth keeps the dragged hero drawn over every
			// widget of that panel.
			NGUITools.AdjustDepth(base.gameObject, teamPanel.depth + 100000);
			// If the screen closes mid-drag, this exit task destroys the object; Cleanup removes
			// it again so it cannot run against a destroyed object.
			superteamUI2Controller.exitTasks += DestroyBeforeRelease;
			superteamUI2Controller.paging = false;
		}
		HeroPickerItemController pickerItem = base.gameObject.GetComponentInChildren<HeroPickerItemController>();
		pickerItem.dragBorder.enabled = true;
		RalveRen.Instance.GetUISoundManager().PlaySound("Select", 0f, null);
	}

	private void DestroyBeforeRelease()
	{
		Cleanup();
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		SuperteamUI2Controller superteamUI2Controller = Object.FindObjectOfType<SuperteamUI2Controller>();
		if (superteamUI2Controller != null)
		{
			superteamUI2Controller.OnDropHeroOn(GetCharacterID(), surface);
			superteamUI2Controller.paging = true;
		}
		Cleanup();
	}

	private void Cleanup()
	{
		SuperteamUI2Controller superteamUI2Controller = Object.FindObjectOfType<SuperteamUI2Controller>();
		if (superteamUI2Controller != null)
		{
			superteamUI2Controller.exitTasks -= DestroyBeforeRelease;
		}
		NGUITools.Destroy(base.gameObject);
	}
}
