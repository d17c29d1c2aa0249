/*
 * A watchtower room for character events. Once active it shows an event timer, and a click opens
 * the event selection menu. It also paints a map quad with the portrait of a hero whose shards an
 * event offers as a reward. UpdatePortrait reads the events scheduled for the current server time
 * and this room's subtype, sorts and reverses them, and scans the first one's reward summary for a
 * Shard entry. The portrait texture loads asynchronously, and OnTextureLoaded applies it through a
 * property block and keeps its handle until the next load or destruction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterEventsRoom : WatchtowerRoom
{
	public static readonly string RoomName = "CharacterEventsRoom";

	public Transform TimerScreenNode;

	public CampaignSubType EventSubType;

	public MeshRenderer _mapBgQuad;

	/// <summary>
	/// Sets color and texture on this renderer only, leaving the shared material unchanged.
	/// </summary>
	private MaterialPropertyBlock _mapPropertyBlock;

	/// <summary>
	/// Shader property IDs, cached in OnSetup.
	/// </summary>
	private int _Color;

	private int _MainTex;

	private bool _isLoading;

	private AssetHandle<Texture2D> _textureHandle;

	protected override IEnumerator RoomEnterCoroutine(object param)
	{
		yield return null;
	}

	protected override void OnSetup()
	{
		if (TimerScreenNode != null && IsActivated())
		{
			ShowTimer();
		}
		// The block and IDs must exist before UpdatePortrait, which returns early while the block
		// is null.
		_mapPropertyBlock = new MaterialPropertyBlock();
		_Color = Shader.PropertyToID("_Color");
		_MainTex = Shader.PropertyToID("_MainTex");
		UpdatePortrait();
	}

	public override void OnUnlocked()
	{
		_app.GetInboxManager().MarkDirty();
		_app.GetTrackingManager().TrackWatchtowerRoomUnlock(RoomName);
		if (TimerScreenNode != null)
		{
			ShowTimer();
		}
	}

	private void ShowTimer()
	{
		_app.GetWatchtowerController().ShowEventTimer(TimerScreenNode, CampaignSubType.CharacterEvent);
	}

	public override void DoClick()
	{
		_app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Dungeon.ToString()));
		EventSelectionMenuUIController.Show(EventSubType);
	}

	public void UpdatePortrait()
	{
		if (_mapBgQuad == null || _mapPropertyBlock == null || _isLoading || _app == null)
		{
			return;
		}
		List<ScheduledEvent> scheduledEvents = _app.GetCampaignManager().ScheduleManager.GetScheduledEvents(ServerTime.Now, EventSubType);
		// Sorting and then reversing puts the last entry by the comparer's order first; only that
		// entry is used below.
		scheduledEvents.Sort(new ScheduledEventComparer());
		scheduledEvents.Reverse();
		if (scheduledEvents == null || scheduledEvents.Count <= 0 || string.IsNullOrEmpty(scheduledEvents[0].Map.ScriptedBattleRewardsID))
		{
			return;
		}
		ScriptedBattleRewardsPrototype rewardSummary = _app.GetRewardsManager().GetRewardSummary(scheduledEvents[0].Map.ScriptedBattleRewardsID);
		if (rewardSummary == null)
		{
			return;
		}
		for (int i = 0; i < rewardSummary.RewardTypes.Length; i++)
		{
			string rewardType = rewardSummary.RewardTypes[i];
			// Only entries whose type is exactly "Shard" qualify; RewardIDs at the same index
			// names the shard.
			if (!string.IsNullOrEmpty(rewardType) && rewardType == "Shard" && Reward.IsValidRewardType(rewardType))
			{
				CharacterAttributeIndex characterAttributeIndex = _app.GetCharacterAttributeIndex();
				CharacterPrototype characterProtoByShardName = Helpers.GetCharacterProtoByShardName(characterAttributeIndex, _app.GetProtoDB(), rewardSummary.RewardIDs[i]);
				// Builds a level-1 instance with an empty ID only to read its view entry's
				// portrait.
				CharacterInstance characterInstance = Helpers.GenerateCharacterInstance(_app, string.Empty, characterProtoByShardName.ProtoID, 1);
				if (characterInstance != null)
				{
					string portrait = characterInstance.ViewEntry.Portrait;
					if (_app != null && _app.GetAssetManager() != null && _app.GetAssetManager().IsSetup)
					{
						_app.GetAssetManager().LoadAssetAsync<Texture2D>(portrait, OnTextureLoaded, null, false, false);
					}
					// Stops at the first shard whose instance is created, so each call starts at
					// most one load.
					break;
				}
			}
		}
	}

	private void OnTextureLoaded(AssetHandle<Texture2D> handle, object param)
	{
		// Unity's overloaded comparison is true once this component is destroyed, which covers a
		// load that finishes afterwards.
		if (this == null)
		{
			return;
		}
		if (_textureHandle != null)
		{
			// The previous handle is released before the new one is stored, so only one portrait
			// texture is held.
			_textureHandle.Release();
		}
		_textureHandle = handle;
		if (_mapPropertyBlock != null)
		{
			// Clear drops earlier values, so the block carries only the color and texture set
			// next.
			_mapPropertyBlock.Clear();
			_mapPropertyBlock.SetColor(_Color, Color.white);
			_mapPropertyBlock.SetTexture(_MainTex, (Texture)handle.asset);
			if (_mapBgQuad != null)
			{
				_mapBgQuad.SetPropertyBlock(_mapPropertyBlock);
			}
		}
		_isLoading = false;
	}

	/// <summary>
	/// Releases the last held portrait handle.
	/// </summary>
	private void OnDestroy()
	{
		if (_textureHandle != null)
		{
			_textureHandle.Release();
			_textureHandle = null;
		}
	}
}
