/*
 * Controls the map frame panel that slides horizontally in and out as map nodes gain and lose
 * focus. Show opens the map terminal watchtower room with campaign, map, node and difficulty
 * parameters, unless that room is already active. OnEnter registers for focus, unfocus and
 * debug-update events, stores the parameters, and may attach a matchmaking debug overlay. OnExit
 * reverses those steps. _isVisible keeps repeated slide calls from starting duplicate tweens.
 */
using UnityEngine;

public class MapFrameUIControllerParams
{
	public CampaignPrototype campaign ;
	public string mapId;
	public string nodeId;
	public MapPanelPvEUIController.DifficultyLevel difficulty;
}

public class MapFrameUIController : UIElement, IEventListener 
{
	public static readonly string UIKey = "map.frame";
	public static readonly string MapPanelDebugUpdateName = "MapPanelDebugUpdate";

	public UIRect mapFrame;
	public UIWidget mapPanelPosition;
	public UIButton backButton;
	public float mapPanelSlide = 500.0f;

	protected MapFrameUIControllerParams _param;
	protected Vector3 _startMapFrame;
	
	protected RalveRen _app;
	protected bool _isVisible;
	
	protected UITopBarHub _topBar;
	protected MatchmakingDebugScreenController _matchmakingDebug;

	private void Start()
	{
		_isVisible = true;
		_startMapFrame = Vector3.zero;
		
		// _isVisible is set true first so that this SlideOut passes its check. The -1 duration
		// makes the frame start off-screen without a visible slide.
		SlideOut(-1f);
	}

	public static void Show(bool zoom, CampaignPrototype campaign, string mapId, string nodeId = null, MapPanelPvEUIController.DifficultyLevel difficultyLevel = MapPanelPvEUIController.DifficultyLevel.Easy)
	{
        WatchtowerState state = BaseRoomUIController.GetWatchtowerState();
        
		// Nothing is queued if the map terminal room is already the active room.
		if(state.GetActiveRoomName() == MapTerminalWatchtowerRoom.RoomName)
		{
            return;
		}

		MapFrameUIControllerParams param = new MapFrameUIControllerParams();
		param.campaign = campaign;
		param.mapId = mapId;
		param.nodeId = nodeId;
		param.difficulty = difficultyLevel;

        RoomUIController.Show(MapTerminalWatchtowerRoom.RoomName, param);
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;

		// debugging code
		if(_app.GetOptionsManager().GetBoolSlow(DebugScreenController.MatchmakingDebugToggle, false))
		{
			GameObject matchmakingDebugObject = _app.GetUIManager().AppendToLayer((int)UILayerEnums.DebugLayer, MatchmakingDebugScreenController.UIKey, null, null);
			_matchmakingDebug = matchmakingDebugObject.GetComponentInChildren<MatchmakingDebugScreenController>();
		}

		if (_app != null)
		{
			_app.GetEventManager().AddListener(this, MapManager.MapNodeFocusEventName);
			_app.GetEventManager().AddListener(this, MapManager.MapNodeUnfocusEventName);
			_app.GetEventManager().AddListener(this, MapPanelDebugUpdateName);
		}

		MapFrameUIControllerParams mapPanelParam = param as MapFrameUIControllerParams;
        
		RefreshMapFrame(mapPanelParam);

		// The back button stays hidden until the FTUE manager reports completion.
		if (backButton != null && !_app.GetFTUEManager().IsFTUEComplete())
		{
			backButton.gameObject.SetActive(false);
		}
	}

	public virtual void RefreshMapFrame(MapFrameUIControllerParams param)
	{
		_param = param;

		if (_param != null)
		{
			var campaignManager = _app.GetCampaignManager();

			if (_param.campaign == null)
			{
				// When no campaign is given, it is looked up from mapId. This writes into the
				// caller's parameter object.
				_param.campaign = campaignManager.GetPrototypeForMap(_param.mapId);
			}
		}
	}

	protected override void OnExit (int direction)
	{
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, MapManager.MapNodeFocusEventName);
			_app.GetEventManager().DetachListener(this, MapManager.MapNodeUnfocusEventName);
			_app.GetEventManager().DetachListener(this, MapPanelDebugUpdateName);

			// debug code to remove matchmaking overlay
			if (_matchmakingDebug != null && _app.GetUIManager() != null)
			{
				_app.GetUIManager().RemoveFromLayer((int)UILayerEnums.DebugLayer, _matchmakingDebug.gameObject);
				_matchmakingDebug = null;
			}
		}
		
		// Both fields are set again by the next OnEnter.
		_app = null;
		_param = null;
	}

	public void OnBackClicked()
	{
		_app.GetUIManager().TendrilManager.OnBack();
	}

	public void SlideOut(float duration)
	{
		if (_isVisible)
		{
			_isVisible = false;

			// The target is the start position plus mapPanelSlide to the right. With the default
			// of 500 that is (500,0,0).
			TweenPosition.Begin(mapFrame.gameObject, duration,
						_startMapFrame +
						Vector3.right * mapPanelSlide,
						false).method = UITweener.Method.CubicIn;
		}

		// Sliding out always hides the debug overlay, even when a battle instance exists.
		UpdateMatchmakingDebugInfo(true);
	}

	public void SlideIn(float duration)
	{
		if (!_isVisible)
		{
			_isVisible = true;

			TweenPosition tween = TweenPosition.Begin(mapFrame.gameObject, duration, this._startMapFrame, false);
			tween.method = UITweener.Method.CubicOut;

			// The sound plays only for animated slide-ins, so an instant snap with duration -1 is
			// silent.
			if (duration > 0)
			{
				RalveRen.Instance.GetUISoundManager().PlaySound("NodeInfoPanel", 0, null);
			}
		}

		UpdateMatchmakingDebugInfo();
	}

	// mostly debug val
	private void UpdateMatchmakingDebugInfo(bool forceOut=false)
	{
		// Does nothing unless the overlay was attached in OnEnter. It shows and fills the overlay
		// only while the outpost manager has a current battle instance.
		if(_matchmakingDebug != null)
		{
			OutpostManager outpostManager = RalveRen.Instance.GetProfile().OutpostManager;
			BattleInstance instance = outpostManager.CurrentBattleInstance;
			if(instance != null && !forceOut)
			{
				_matchmakingDebug.gameObject.SetActive(true);
				_matchmakingDebug.Populate(instance);
			}
			else
			{
				_matchmakingDebug.gameObject.SetActive(false);
			}
		}
	}

	public virtual bool HandleEvent(IEvent e)
	{
		string name = e.GetName();
		if (name == MapManager.MapNodeFocusEventName)
		{
			// The focus event's data, if present, is a bool. True snaps the frame in with -1;
			// otherwise it slides in over 0.5 seconds.
			bool snapInstantly = (e.GetData() != null) ? (bool)e.GetData() : false;
			SlideIn(snapInstantly ? -1 : 0.5f);
		}
		else if (name == MapManager.MapNodeUnfocusEventName)
		{
			SlideOut(0.5f);
		}
		else if (name == MapPanelDebugUpdateName)
		{
			UpdateMatchmakingDebugInfo();
		}

		return false;
	}
}
