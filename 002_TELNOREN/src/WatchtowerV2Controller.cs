using System.Collections.Generic;

using UnityEngine;

using Json;

public class WatchtowerV2Controller : IEventListener
{
	public static readonly string WatchtowerPanStartEventName = "WatchtowerPanStart";
	public static readonly string WatchtowerPanEndEventName = "WatchtowerPanEnd";
	private RalveRen _app;
	private FloatersUIController _floatersUI;
	private Dictionary<int, UIElement> _floaterInstances;

	public class WatchtowerLabelParams
	{
		public EventManager events;
		public string labelText;
	}

	public WatchtowerV2Controller()
	{
	}

	// Public methods

	public void Setup( RalveRen app )
	{
		_app = app;

		_floaterInstances = new Dictionary<int, UIElement>();
	}

	public void Teardown()
	{
		DestroyLabels();
		_floaterInstances = null;
		_floatersUI = null;
		_app = null;
	}

	public class WatchtowerTimerParams
	{
		public EventManager events;
		public long timeLeft;
		public CampaignSubType SubType;
		public RalveRen app;
	}

	private void AcquireFloatersUI()
	{
		if( _floatersUI == null )
		{
			_floatersUI = GameObject.FindObjectOfType<FloatersUIController>();
		}
	}

	public void ShowLabel( Transform trackedTransform, string labelLocKey )
	{
		AcquireFloatersUI();

		var labelParams = new WatchtowerLabelParams();
		labelParams.events = _app.GetEventManager();
		labelParams.labelText = _app.GetLocalizationManager().T(labelLocKey);

		GameObject uiItem = _app.GetUIManager().InstantiateUIElement(WatchtowerLabelUIHub.UIKey, _floatersUI.transform);

		WatchtowerLabelUIHub hub = uiItem.GetComponentInChildren<WatchtowerLabelUIHub>();
		#if DEBUG
		DebugUtils.Assert( hub != null, "Unable to get WatchtowerLabelUIHub component from UI prefab" );
		#endif
		if( hub != null )
		{
			// Acquired hub, send params on enter
			hub.InvokeOnEnter(0,labelParams);

			// Get trackable
			int matchId = -1;
			_floatersUI.BindFloaterToObject( trackedTransform, uiItem, 10, out matchId, false );

			// Track
			_floaterInstances.Add( matchId, hub );
		}
	}

	public void ShowLock( Transform trackedTransform, WatchtowerRoom.RequirementState requirementState )
	{
		AcquireFloatersUI();

		GameObject uiItem = _app.GetUIManager().InstantiateUIElement(WatchtowerRoomLockUIHub.UIKey, _floatersUI.transform);

		WatchtowerRoomLockUIHub hub = uiItem.GetComponentInChildren<WatchtowerRoomLockUIHub>();
		#if DEBUG
		DebugUtils.Assert( hub != null, "Unable to get WatchtowerRoomLockUIHub component from UI prefab" );
		#endif
		if( hub != null )
		{
			bool hasLockGraphic = requirementState == WatchtowerRoom.RequirementState.Unmet;
			// Acquired hub, send params on enter
			hub.InvokeOnEnter(0,hasLockGraphic);

			// Get trackable
			int matchId = -1;
			_floatersUI.BindFloaterToObject( trackedTransform, uiItem, 10, out matchId, false );

			// Track
			if( _floaterInstances.ContainsKey( matchId ) )
			{
				_floaterInstances[matchId] = hub;
			}
			else
			{
				_floaterInstances.Add( matchId, hub );
			}
		}
	}

	public void DestroyLabels()
	{
		if( _floaterInstances != null && _floatersUI != null )
		{
			foreach( KeyValuePair<int,UIElement> pair in _floaterInstances )
			{
				if( pair.Value != null )
				{
					pair.Value.InvokeOnExit(0,false);
					_floatersUI.UnbindFloater( pair.Key );
					GameObject.Destroy( pair.Value.gameObject );
				}
			}
			_floaterInstances.Clear();
		}
	}

	public void ShowEventTimer( Transform trackedTransform, CampaignSubType subType )
	{
		var eventTimerParams = new WatchtowerTimerParams();
		eventTimerParams.app = _app;
		eventTimerParams.events = _app.GetEventManager();
		eventTimerParams.timeLeft = _app.GetMissionsController().GetDailyMissionTimeLeft();
		eventTimerParams.SubType = subType;

		GameObject uiItem = _app.GetUIManager().InstantiateUIElement(WatchtowerEventTimerUIHub.UIKey, trackedTransform);

		WatchtowerEventTimerUIHub hub = uiItem.GetComponentInChildren<WatchtowerEventTimerUIHub>();
		#if DEBUG
		DebugUtils.Assert( hub != null, "Unable to get WatchtowerEventTimerUIHub component from UI prefab" );
		#endif
		if( hub != null )
		{
			// Acquired hub, send params on enter
			hub.InvokeOnEnter(0,eventTimerParams);

			// @hack fix position as needed
			hub.transform.localPosition = Vector3.zero;
			hub.transform.localScale = new Vector3( 0.015f, 0.015f, 0.015f );
			hub.transform.localRotation = Quaternion.Euler( new Vector3(0,180,0) );
		}
	}

	public void ShowCredits()
	{
		// load the file
		TextAsset creditsFile = Resources.Load(Files.creditsFile) as TextAsset;
		Json.Value credits = Json.Parser.Parse(creditsFile.text);

		// queue the popup
		var popupParams = new CreditsParams(_app.GetLocalizationManager(), credits);
		_app.GetPopupManager().QueuePopup(CreditsUIHub.UIKey, popupParams);
	}

	public class CreditsParams : IPopupData
	{
		public CreditsParams(LocalizationManager loc, Json.Value credits)
		{
			Loc = loc;
			Credits = credits;
		}

		public LocalizationManager Loc { get; private set; }

		public Json.Value Credits { get; private set; }
	}

	// IEventListener

	public bool HandleEvent( IEvent evt )
	{
		return false;
	}

}
