/*
 * Switches between a red globe and a blue globe in the watchtower. When the survival room is
 * ready, the globe is worked out from the survival mode state. A rollover message always switches
 * it to red. The two globe objects are always set to opposite states.
 */
using UnityEngine;

public class SurvivalModeWatchtowerObjectController : MonoBehaviour, IEventListener
{
	public GameObject blueGlobeObject;
	public GameObject redGlobeObject;

	private RalveRen _app;

	public SurvivalModeWatchtowerObjectController ()
	{
	}

	void Start()
	{
		_app = RalveRen.Instance;
		if (_app != null)
		{
			_app.GetEventManager().AddListener(this, SurvivalModeWatchtowerRoom.SurvivalModeRoomReadyEventName);
			_app.GetEventManager().AddListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);
		}
	}
	
	void OnDestroy()
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, SurvivalModeWatchtowerRoom.SurvivalModeRoomReadyEventName);
			_app.GetEventManager().DetachListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);
		}
	}
	
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(SurvivalModeWatchtowerRoom.SurvivalModeRoomReadyEventName))
		{
			UpdateGlobe();
		}

		if (evt.GetName().Equals(SurvivalModeManager.SurvivalModeRolledOverMessage))
		{
			SetGlobeActive(true);
		}

		return false;
	}

	public void UpdateGlobe()
	{
		if (_app != null && _app.GetSurvivalModeManager() != null)
		{
			SurvivalModeManager smm = _app.GetSurvivalModeManager();
			
			// Red is shown only when no nodes have been cleared and no node is engaged, which is
			// signalled by EngagedNode being negative. Any progress shows blue.
			if (smm.NumNodesCleared == 0 && smm.EngagedNode < 0)
			{
				SetGlobeActive(true);
			}
			else
			{
				SetGlobeActive(false);
			}
		}
		else
		{
			// With no app or no survival manager, the blue globe is shown.
			SetGlobeActive(false);
		}
	}

	public void SetGlobeActive(bool active)
	{
		redGlobeObject.SetActive(active);
		blueGlobeObject.SetActive(!active);
	}

	void Update()
	{
	}
}
