/*
 * Runs the campaign map room and the parameters that say which campaign, map and node to show. On
 * entry it hands the watchtower camera to MapManager, waits for the camera snap, then views and
 * centers a map according to how the player is coming back. Map focus, unfocus and view-map
 * events, listened for only while the room is open, move the camera offset or switch maps behind a
 * fade. The last used campaign mode is kept as per-mode timestamps in options. On exit the current
 * map and node are written into the last UI entry so that going back reopens them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MapWatchtowerRoomParams : BaseWatchtowerRoomParams
{
	// Expected: Both or none
	public string campaignProtoId;
	public string mapProtoId;
	// Optional: defaults to last selected
	public string mapNodeId;
	public bool selectNode;
	public MapPanelPvEUIController.DifficultyLevel difficulty;
	public ReturningToMapType comingBackToMap;

	/// <summary>
	/// Each field is written under a key prefixed with room_; the enums are stored as their names.
	/// </summary>
	public override Json.Value ToJsonObject()
	{
		Json.Value val = base.ToJsonObject();
		
		val["room_campaignProtoId"] = Json.Factory.CreateString(campaignProtoId);
		val["room_mapProtoId"] = Json.Factory.CreateString(mapProtoId);
		val["room_mapNodeId"] = Json.Factory.CreateString(mapNodeId);
		val["room_selectNode"] = Json.Factory.CreateBoolean(selectNode);
		val["room_difficulty"] = Json.Factory.CreateString(difficulty.ToString());
		val["room_comingBackToMap"] = Json.Factory.CreateString(comingBackToMap.ToString());

		return val;
	}
	
	protected override void FromJsonObject(Json.Value jsonObject)
	{
		base.FromJsonObject(jsonObject);

		campaignProtoId = jsonObject["room_campaignProtoId"].AsString;
		mapProtoId = jsonObject["room_mapProtoId"].AsString;
		mapNodeId = jsonObject["room_mapNodeId"].AsString;
		// selectNode is read back from the key that ToJsonObject writes.
		selectNode = jsonObject["room_selectNode"].AsBoolean;
		// Enums are parsed back from the names that ToJsonObject wrote.
		difficulty = Json.Converter.AsEnum<MapPanelPvEUIController.DifficultyLevel>(jsonObject["room_difficulty"]);
		comingBackToMap = Json.Converter.AsEnum<ReturningToMapType>(jsonObject["room_comingBackToMap"]);
	}
}
		
public class MapWatchtowerRoom : WatchtowerRoom, IEventListener
{
	public static readonly string RoomName = "MapRoom";
	public MeshRenderer MapBGQuad;
		
	public MapManager mapManager;
		
	private bool _switchingMap;

	public bool comeBackToMapDone;

	// Backgrounds don't update their blankets immediately on mode change.
	// So this is set only when we are in control of how the mode changes.
	// This prevents a problem where the mode gets changed to NORMAL by
	// another part of the code and the APB HARD camera has some issues
	// setting up blankets..
	private int _lastViewedMode = -1;

	/// <summary>
	/// The index into this array is the mode number, and each key stores the server time when that
	/// mode was last used.
	/// </summary>
	private static readonly string[] CampaignModeLastUsed =
	{
		"CampaignModeNormalLastUsed",
		"CampaignModeHardLastUsed"
	};

	/// <summary>
	/// Picks the mode with the newest stored time; with normal at 1000 and hard at 2000 it returns
	/// 1. Ties go to the lower index because the comparison is strict.
	/// </summary>
	public static int GetLastUsedCampaignMode(OptionsManager options)
	{
		int bestMode = -1;
		int bestTime = 0;

		for(int i=0, count=CampaignModeLastUsed.Length; i<count; ++i)
		{
			string key = CampaignModeLastUsed[i];
			int storedModeTime = options.GetIntSlow(key, -1);
			if(storedModeTime > bestTime)
			{
				bestTime = storedModeTime;
				bestMode = i;
			}
		}

		// No key held a positive time, so mode 0 is stamped now and returned.
		if(bestMode < 0)
		{
			// Default normal mode
			SetLastUsedCampaignMode(options, 0);
			bestMode = 0;
		}

		return bestMode;
	}

	public static void SetLastUsedCampaignMode(OptionsManager options, int mode)
	{
		// Out-of-range modes are ignored, including the -1 that OnRoomExited passes when no mode
		// was viewed.
		if(mode >= 0 && mode < CampaignModeLastUsed.Length)
		{
			options.SetIntSlow(CampaignModeLastUsed[mode], (int)ServerTime.Now);
		}
	}

	/// <summary>
	/// Reads the mode of the current map from its campaign; a null manager stores -1, which keeps
	/// OnRoomExited from writing a mode.
	/// </summary>
	private void SetLastViewedMapMode(MapManager mapManager)
	{
		int mode = -1;
		if(mapManager != null)
		{
			string mapID = mapManager.CurrentMap.ProtoID;
			CampaignMap cmap = mapManager.CurrentCampaign.GetCampaignMapForMapID(mapID);
			mode = cmap.GetModeForMapID(mapID);
		}
		_lastViewedMode = mode;
	}
		
	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		// roomParams is used without a null check, so entry needs a MapWatchtowerRoomParams.
		MapWatchtowerRoomParams roomParams = param as MapWatchtowerRoomParams;
		
		// The map camera is set here and cleared on exit, as are the three event listeners.
		mapManager.MapCamera = _state.WatchtowerCamera.CachedCamera;
		_app.GetEventManager().AddListener(this, MapManager.MapNodeFocusEventName);
		_app.GetEventManager().AddListener(this, MapManager.MapNodeUnfocusEventName);
		_app.GetEventManager().AddListener(this, MapManager.ViewMapEventName);

		// Map setup waits until the camera snap callback has fired.
		bool cameraSnapDone = false;
		_state.SnapToCameraNode(cameraNode, delegate
		{
			cameraSnapDone = true;
		});
		while(!cameraSnapDone)
		{
			yield return null;
		}
		
		mapManager.Setup(MapBGQuad);
		
		// Each branch below sets this flag in its map-view callback, and the loop after the switch
		// waits for it.
		comeBackToMapDone = false;

		switch (roomParams.comingBackToMap)
		{
			case ReturningToMapType.None:
				mapManager.ViewMap(
					roomParams.campaignProtoId,
					roomParams.mapProtoId,
					delegate() {
					{
						SetLastViewedMapMode(mapManager);
						// A given node is centered with the requested selection and difficulty;
						// otherwise the last available node is selected at Easy.
						if(!string.IsNullOrEmpty(roomParams.mapNodeId))
						{
							mapManager.CenterMapOnNode(
									roomParams.mapNodeId,
									roomParams.selectNode,
									roomParams.difficulty,
									true);
						}
						else
						{
							string lastAvailableNodeId = _app.GetProfile().MapStateManager.GetLastAvailableNode(mapManager.CurrentCampaign, mapManager.CurrentMap);
							mapManager.CenterMapOnNode(
								lastAvailableNodeId,
								true,
								MapPanelPvEUIController.DifficultyLevel.Easy,
								true);
						}
					
						comeBackToMapDone = true;
					}   
					});
				break;
			// Back-button and battle returns share one centering path.
			case ReturningToMapType.BackButton:
			case ReturningToMapType.FromBattle:
			case ReturningToMapType.FromPvPBattle:
				HandleReturnToMapCentering(roomParams, mapManager);
				break;
		case ReturningToMapType.FromFind:
			mapManager.ViewMap(
				roomParams.campaignProtoId,
				roomParams.mapProtoId,
				delegate(){
					// Passing null sets _lastViewedMode to -1, so exit records no mode and later
					// map switches do not start tracking one.
					SetLastViewedMapMode(null);
					mapManager.CenterMapOnNode(
						roomParams.mapNodeId,
						roomParams.selectNode,
						roomParams.difficulty,
						true);
					
					comeBackToMapDone = true;
				});
			break;
		}

		while (!comeBackToMapDone)
		{
			yield return null;
		}
			
		if (_app.GetGlobalConfig().enableFTUE == true)
		{
			// After every map enter, check if there are any FTUE events that we should trigger
			var ftueManager = _app.GetFTUEManager();

			// Only one of these should happen; if first succeeds, skip the rest
			if (ftueManager.TriggerEvent("FirstMapPvEView") == false)
			{
				if (ftueManager.TriggerEvent("SecondMapPvEView") == false)
				{
					//Third MAP
					ftueManager.TriggerEvent("ThirdMapPvEView");
				}  
			}
		}
	} 
	
	public void HandleReturnToMapCentering(MapWatchtowerRoomParams roomParams, MapManager mapManager)
	{
		// With a node id, that map is shown and centered, and the node, campaign and map are saved
		// as the previous keys; without one, the previous map is shown.
		if(!string.IsNullOrEmpty(roomParams.mapNodeId))
		{
			mapManager.ViewMap(
				roomParams.campaignProtoId,
				roomParams.mapProtoId,
				delegate(){
					SetLastViewedMapMode(mapManager);

					OptionsManager options = _app.GetOptionsManager();
					
					mapManager.CenterMapOnNode(
						roomParams.mapNodeId,
						roomParams.selectNode,
						roomParams.difficulty,
						true);
					
					// Update the previous node keys if you won the battle
					options.SetStringSlow(MapManager.PreviousNodeKey, roomParams.mapNodeId);
					options.SetStringSlow(MapManager.PreviousCampaignKey, roomParams.campaignProtoId);
					options.SetStringSlow(MapManager.PreviousMapKey, roomParams.mapProtoId);
					comeBackToMapDone = true;
				});
		}
		else
		{
			// The return type is passed on to ViewPreviousMap.
			mapManager.ViewPreviousMap(delegate(){
					SetLastViewedMapMode(mapManager);
					comeBackToMapDone = true;
				},
				true,
				roomParams.comingBackToMap
			);
		}
	}

	public override void OnWatchtowerOpenExtraAction(Action completionCallback)
	{
		// Hands the completion callback to the map manager's change animations.
		mapManager.TryPlayMapChangeAnimations(completionCallback);
	}
	
	protected override void OnRoomExited(WatchtowerRoom nextRoom)
	{
		SetLastUsedCampaignMode(_app.GetOptionsManager(), _lastViewedMode);

		// We should be safe and just write to the last UI parameters object here,
		// rather than instantiating a new UIWindowParameters class
			
		// Set up the parameters needed to return to this room
		UIManager uiManager = _app.GetUIManager();
		// Built before Teardown because it reads the current campaign, map and selected node from
		// mapManager; the saved params reopen the map with that node selected.
		uiManager.SetNewDataForLastUI(RoomUIController.UIKey, new RoomUIController.RoomUIParam()
		{
			roomName = roomName,
			roomParam = new MapWatchtowerRoomParams()
			{
				campaignProtoId = mapManager.CurrentCampaign == null ? null : mapManager.CurrentCampaign.ProtoID,
				mapProtoId = mapManager.CurrentMap == null ? null : mapManager.CurrentMap.ProtoID,
				mapNodeId = mapManager.SelectedNode == null ? null : mapManager.SelectedNode.NodeId,
				selectNode = true,
				comingBackToMap = ReturningToMapType.None
			}
		});
			
		_app.GetEventManager().DetachListener(this, MapManager.MapNodeFocusEventName);
		_app.GetEventManager().DetachListener(this, MapManager.MapNodeUnfocusEventName);
		_app.GetEventManager().DetachListener(this, MapManager.ViewMapEventName);
		mapManager.MapCamera = null;
		mapManager.Teardown();
	}
		
	public override bool SubclassHandleEvent(IEvent e)
	{
		string eName = e.GetName();
		if(eName == MapManager.MapNodeFocusEventName)
		{
			// Event data true snaps the camera; null or false tweens it over 0.3 s.
			bool snapMode = (e.GetData() == null) ? false : (bool)e.GetData();
			CombatCameraOffsetStrategy offset = _state.WatchtowerCamera.SwitchMode(CombatCameraStrategyKey.Offset) as CombatCameraOffsetStrategy;
			if(snapMode)
			{
				offset.SnapOffsetCamera(mapManager.mapCameraOffset);
			}
			else
			{
				offset.OffsetCamera(mapManager.mapCameraOffset, 0.3f);
			}
		}
		else if(eName == MapManager.MapNodeUnfocusEventName)
		{
			bool snapMode = (e.GetData() == null) ? false : (bool)e.GetData();
			// centerOffset is set before switching modes, then the offset is moved back to zero.
			CombatCameraOffsetStrategy offset = _state.WatchtowerCamera.GetStrategy(CombatCameraStrategyKey.Offset) as CombatCameraOffsetStrategy;
			offset.centerOffset = mapManager.mapCameraOffset;
			_state.WatchtowerCamera.SwitchMode(CombatCameraStrategyKey.Offset);
			if(snapMode)
			{
				offset.SnapOffsetCamera(Vector2.zero);
			}
			else
			{
				offset.OffsetCamera(Vector2.zero, 0.3f);
			}
		}
		else if(eName == MapManager.ViewMapEventName)
		{
			// A switch is ignored while another switch or a map load is in progress.
			if(!_switchingMap && !mapManager.IsLoading)
			{
				CombatCameraOffsetStrategy offset = _state.WatchtowerCamera.SwitchMode(CombatCameraStrategyKey.Offset) as CombatCameraOffsetStrategy;
				
				// Data is a string array holding the campaign id, then the map id.
				string[] data = e.GetData() as string[];
				
				string campaignId = data[0];
				string mapId = data[1];
				
				FadeToColorController fade = _app.GetFadeToColor();
				UIManager uiManager = _app.GetUIManager();
				
				// The pump stays blocked from the fade-out until the new map is centered and
				// fading in, and it is released with the same token.
				string token = uiManager.BlockPump();
				_switchingMap = true;
				
				fade.FadeOut(Color.black, 0.1f, delegate {
					
					offset.SnapOffsetCamera(Vector2.zero);
					
					mapManager.ViewMap(campaignId, mapId, delegate {
						
						// The mode is refreshed only while one is being tracked, so it stays -1
						// after a find-based entry.
						if( _lastViewedMode >= 0 )
						{
							SetLastViewedMapMode(mapManager);
						}

						string lastAvailableNodeId = _app.GetProfile().MapStateManager.GetLastAvailableNode(mapManager.CurrentCampaign, mapManager.CurrentMap);
						mapManager.CenterMapOnNode(
							lastAvailableNodeId,
							true,
							MapPanelPvEUIController.DifficultyLevel.Easy,
							true);
					
						// Fade in
						fade.FadeIn(Color.black, FadeToColorController.STANDARD_FADE_DURATION);
						
						// Unblock input blocker pump
						uiManager.UnblockPump(token);

						_switchingMap = false;
					});
				});
			}
			else
			{
				LoggingManager.LogWarning("MapWatchtowerRoom: Trying to load another room but we either switichingMap or MapManager is loading " + _switchingMap + " " + mapManager.IsLoading);
			}
		}
		return false;
	}

	public override int PlayerLevelRequirement ()
	{
		return ROOM_HAS_NO_LEVEL_REQUIREMENT;
	}

	public override List<Currency> CostRequirement () 
	{
		return null;
	}
}
