using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Drives one battle card in the find list, filling it from a UserFindBattleData: cost buttons,
/// title, drop-rate label, lock and difficulty toggles, and an arena screenshot loaded
/// asynchronously. For live-event campaigns it listens for schedule messages that lock, unlock or
/// expire the card, and its per-frame Update shows the remaining event time through the parent
/// FindElementHub. Setup must come before Teardown, HandleEvent or Update, since they all read
/// _battleData and its campaign.
/// </summary>
public class FindBattleElementHub : MonoBehaviour, IEventListener, IFindElement
{
	public UITexture 			texture;
	public UISprite 			locked;
	public CurrencyButton		battleButton;
	public CurrencyButton		lockedbattleButton;
	public UIToggle 			buttonToggle;
	public UIToggle				difficultyToggle;

	private bool				_isLocked;
	private bool				_isNormal;
	/// <summary>
	/// -1 forces the first positive remaining time to be pushed to the notification.
	/// </summary>
	private long				_prevTimeRemaining;
	private LocalizationManager _loc;

	/// <summary>
	/// The clone taken in OnArenaTextureLoaded; Teardown releases it.
	/// </summary>
	private AssetHandle<Texture2D> 		_handle;
	private UserFindBattleData 			_battleData;
	private FindElementHub				_elementHub;
	private System.Action				_onExpired;

	public IUserFindData FindData { get { return _battleData; } }

	public void Setup( FindElementHub elementHub, UserFindBattleData battleData, System.Action onExpired ) 
	{
		_battleData = battleData;
		_prevTimeRemaining = -1;
		_elementHub = elementHub;
		_onExpired = onExpired;

		elementHub.ClearNotification();

		RalveRen app = RalveRen.Instance;
		_loc = app.GetLocalizationManager();

		ScriptedBattlePrototype battle 	= _battleData.battle;
		ArenaPrototype arena 			= _battleData.arena;
		MapPrototype map 				= _battleData.map;
		MapNode node 					= map.Nodes[_battleData.mapNode];

		List<Currency> attemptCost = Helpers.GetBattleCost(battle, null);

		battleButton.UpdateCurrency(attemptCost,
			_loc.T("tf_battle_plan"),
			string.Empty,
			string.Empty,
			int.MaxValue, false, null, true, null, true, null);
		lockedbattleButton.UpdateCurrency(null,
			_loc.T("tf_battle_locked"),
			string.Empty,
			string.Empty,
			-1, true, null, false, null, true, null);

		if (!string.IsNullOrEmpty(node.Name))
		{
			elementHub.SetTitle(_loc.T(node.Name));
		}

		if (!string.IsNullOrEmpty(node.Description))
		{
			elementHub.SetDescription(_loc.T(node.Description));
		}

		elementHub.SetPercentage(_battleData.percentage, _loc, app.GetGlobalConfig(), app.GetColorManager());

		// The same formula appears in ChangeCampaignMapLockedStateForEventCard, and the two must
		// stay in agreement.
		_isLocked = (!_battleData.isNodeAvailable || _battleData.isCampaignMapLocked);
		_isNormal = (_battleData.mode == DifficultyMode.Normal);

		// Listeners are added only for live-event campaigns; TeardownListeners uses the same test,
		// so the pairs match.
		SetupListeners();
		RefreshState();

		texture.alpha = 0f;
		app.GetAssetManager().LoadAssetAsync<Texture2D>(arena.ScreenshotAsset, OnArenaTextureLoaded, null, false, false);

		// Called directly so the time-remaining notification appears before the first frame.
		Update();
	}

	private void ChangeCampaignMapLockedStateForEventCard(bool locked)
	{
		// Skips repeat messages that would not change the state, and any campaign that is not a
		// live event.
		if (_battleData == null ||
			_battleData.isCampaignMapLocked == locked ||
			_battleData.campaign.Type != CampaignType.LiveEvent) 
		{
			return;
		}

		_battleData.isCampaignMapLocked = locked;
		_isLocked = (!_battleData.isNodeAvailable || _battleData.isCampaignMapLocked);

		RefreshState();
	}

	public void Teardown()
	{
		TeardownListeners();

		if(_handle != null)
		{
			_handle.Release();
			_handle = null;
		}

		_loc = null;
		_elementHub = null;
	}

	private void SetupListeners()
	{
		RalveRen app = RalveRen.Instance;
		if(app != null && _battleData.campaign.Type == CampaignType.LiveEvent)
		{
			var eventManager = app.GetEventManager();
			eventManager.AddListener(this, EventScheduleManager.LiveEventScheduleDeactivatedMessage);
			eventManager.AddListener(this, EventScheduleManager.LiveEventOpenedMessage);
			eventManager.AddListener(this, EventScheduleManager.LiveEventClosedMessage);
		}
	}

	private void TeardownListeners()
	{
		RalveRen app = RalveRen.Instance;
		if(app != null && _battleData.campaign.Type == CampaignType.LiveEvent)
		{
			var eventManager = app.GetEventManager();
			eventManager.DetachListener(this, EventScheduleManager.LiveEventScheduleDeactivatedMessage);
			eventManager.DetachListener(this, EventScheduleManager.LiveEventOpenedMessage);
			eventManager.DetachListener(this, EventScheduleManager.LiveEventClosedMessage);
		}
	}

	public bool HandleEvent(IEvent evt)
	{
		EventSchedulePrototype schedulePrototype = evt.GetData() as EventSchedulePrototype;

		// Ignores messages about other campaigns by comparing the schedule's CampaignId with this
		// card's campaign.
		if (schedulePrototype == null ||
			_battleData == null ||
			_battleData.campaign == null ||
			schedulePrototype.CampaignId != _battleData.campaign.ProtoID)
		{
			return false;
		}

		// Expiry and open or close are checked independently, though each message has only one
		// name.
		if (evt.GetName() == EventScheduleManager.LiveEventScheduleDeactivatedMessage && _onExpired != null)
		{
			_onExpired();
		}

		if (evt.GetName() == EventScheduleManager.LiveEventOpenedMessage)
		{
			ChangeCampaignMapLockedStateForEventCard(false);
		}

		if (evt.GetName() == EventScheduleManager.LiveEventClosedMessage)
		{
			ChangeCampaignMapLockedStateForEventCard(true);
		}

		return false;
	}

	public bool OnElementClick()
	{
		if(!_isLocked)
		{
			MapWatchtowerRoomParams param = new MapWatchtowerRoomParams();
			param.campaignProtoId = _battleData.campaign.ProtoID;
			param.mapNodeId = _battleData.mapNode;
			param.mapProtoId = _battleData.map.ProtoID;
			param.selectNode = true;
			param.comingBackToMap = ReturningToMapType.FromFind;
			RoomUIController.Show(MapWatchtowerRoom.RoomName, param, false);
		}

		// The return value tells the caller whether the click opened the map.
		return !_isLocked;
	}

	private void RefreshState()
	{
		buttonToggle.value = _isLocked;
		difficultyToggle.value = _isNormal;
	}

	private void OnArenaTextureLoaded(AssetHandle<Texture2D> handle, object param)
	{
		// Unity's overloaded == reports a destroyed component as null, so a load that finishes
		// after the card is destroyed is dropped.
		if(this == null)
		{
			return;
		}

		// Keeps its own clone and releases the callback's handle below, so the asset stays alive
		// until Teardown.
		_handle = handle.Clone();
		if (_handle != null && _handle.asset != null) 
		{
			texture.mainTexture = _handle.asset;
			TweenAlpha.Begin(texture.gameObject, 0.2f, 1f);

			// Fixes bad aspect ratio when cropping
			if (texture.mainTexture != null && texture.mainTexture.height != 0) {
				texture.aspectRatio = (float)texture.mainTexture.width / (float)texture.mainTexture.height;
				texture.SetDimensions (texture.width, texture.height + 1);
			}
		}

		handle.Release();
	}

	private void Update()
	{
		RalveRen app = RalveRen.Instance;

		// Only event-based chunks will expire
		if (app != null && _battleData.campaign.Type == CampaignType.LiveEvent && !_battleData.isCampaignMapLocked)
		{
			long time = 0;
			if(_battleData.isNodeAvailable)
			{
				// An unavailable node leaves time at 0, which clears the notification.
				time = app.GetCampaignManager().ScheduleManager.GetLeastLogicalTimeRemaining(_battleData.campaign, _battleData.map.ProtoID, ServerTime.Now);
			}

			if (_loc != null && time > 0)
			{
				// Reformats the label only when the remaining time changes.
				if(_prevTimeRemaining != time)
				{
					_prevTimeRemaining = time;
					_elementHub.SetNotificationTimeRemaining(_loc, time);
				}
			}
			else
			{
				_elementHub.ClearNotification();
			}
		}
	}
}
