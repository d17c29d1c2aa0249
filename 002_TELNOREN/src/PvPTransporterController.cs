/*
 * Sets the animator's "arenaState" integer from the PvP node manager's arena display state. This
 * happens each time the map-terminal room reports that it is ready. It listens from Start and
 * detaches in OnDestroy.
 */
using UnityEngine;


public class PvPTransporterController : MonoBehaviour, IEventListener
{
	private Animator _anim;

	public PvPTransporterController ()
	{
	}

	void Start()
	{
		_anim = gameObject.GetComponent<Animator>();

		RalveRen app = RalveRen.Instance;
		if (app != null)
		{
			app.GetEventManager().AddListener(this, MapTerminalWatchtowerRoom.MapTerminalRoomReadyEventName);
		}
	}

	void OnDestroy()
	{
		RalveRen app = RalveRen.Instance;
		if (app != null)
		{
			app.GetEventManager().DetachListener(this, MapTerminalWatchtowerRoom.MapTerminalRoomReadyEventName);
		}
	}

	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName().Equals(MapTerminalWatchtowerRoom.MapTerminalRoomReadyEventName))
		{
			RalveRen ralveRen = RalveRen.Instance;
			PvPNodeManager pvpNodeManager = ralveRen.GetProfile().PvPNodeManager;
			
			if (pvpNodeManager != null)
			{
				// Animator parameters take ints, so the display state is cast. If there is no PvP
				// node manager, the animator is left as it is.
				int state = (int)pvpNodeManager.GetArenaDisplayState();
				_anim.SetInteger("arenaState", state);
			}
		}

		return false;
	}

	void Update()
	{
	}
}
