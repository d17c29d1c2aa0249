/*
 * Hides and restores a child AmbientSpawnNode in response to events from the app's EventManager. A
 * true "LevelUpToggle" parks the node far away, while a false one or a "ReturnToMainMenu" puts it
 * back. Start polls once per frame until RalveRen.Instance exists before subscribing. OnDestroy
 * detaches only if the instance still exists. _oldPos and _moved are shared by MoveOut and MoveIn,
 * so a node is moved out at most once and is restored to the local position saved at that time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpawnListener : MonoBehaviour, IEventListener
{
	private Vector3 _oldPos;

	private bool _moved;

	private IEnumerator Start()
	{
		// Subscribing needs the app singleton; yielding null waits one frame per check.
		while (RalveRen.Instance == null)
		{
			yield return null;
		}
		RalveRen app = RalveRen.Instance;
		EventManager evtMgr = app.GetEventManager();
		evtMgr.AddListener(this, "LevelUpToggle");
		evtMgr.AddListener(this, "ReturnToMainMenu");
	}

	private void Update()
	{
	}

	public bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if (name != null)
		{
			if (!(name == "LevelUpToggle"))
			{
				if (name == "ReturnToMainMenu")
				{
					AmbientSpawnNode componentInChildren = base.gameObject.GetComponentInChildren<AmbientSpawnNode>();
					// Restores only if the node is currently parked, so _oldPos is never applied
					// when nothing was saved.
					if (componentInChildren != null && this._moved)
					{
						this.MoveIn(componentInChildren);
					}
				}
			}
			else
			{
				AmbientSpawnNode componentInChildren = base.gameObject.GetComponentInChildren<AmbientSpawnNode>();
				if (componentInChildren != null)
				{
					// The event data must be a boxed bool; any other payload makes this cast
					// throw.
					bool b = (bool)evt.GetData();
					// The _moved checks stop a second MoveOut from overwriting _oldPos with the
					// parked position, which would lose the real one.
					if (b && !this._moved)
					{
						this.MoveOut(componentInChildren);
					}
					else if (!b && this._moved)
					{
						this.MoveIn(componentInChildren);
					}
				}
			}
		}
		// Returns false for every event, handled or not.
		return false;
	}

	public void MoveOut(AmbientSpawnNode node)
	{
		this._oldPos = node.gameObject.transform.localPosition;
		// Moves the node 10000 units along each local axis rather than disabling it.
		node.gameObject.transform.localPosition = Vector3.one * 10000f;
		this._moved = true;
	}

	public void MoveIn(AmbientSpawnNode node)
	{
		node.gameObject.transform.localPosition = this._oldPos;
		this._moved = false;
	}

	private void OnDestroy()
	{
		if (RalveRen.Instance != null)
		{
			RalveRen instance = RalveRen.Instance;
			EventManager eventManager = instance.GetEventManager();
			eventManager.DetachListener(this, "LevelUpToggle");
			eventManager.DetachListener(this, "ReturnToMainMenu");
		}
	}
}
