/*
 * Keeps the player's inbox. It holds a list of server messages loaded through profile
 * transactions, and each load adds client-built messages for live events, login bonuses and
 * leaderboard rewards. Setup must run first: it reads the load limit and creates the persisted
 * pool that holds read states of those injected messages, and Teardown flushes pending read states
 * before dropping its references. Callers read through GetMessages, which reloads only when the
 * cache is dirty or a reload is forced, then filters and sorts. Read states of server messages are
 * batched in memory and sent by FlushReadData, claims go out as counted transactions, and OnUpdate
 * queues an event for messages that have just expired.
 */
using Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InboxManager
{
	/// <summary>
	/// Controller and action names passed to SendProfileTransaction for loading messages, claiming
	/// and saving seen states.
	/// </summary>
	private static readonly string ServerInboxController = "InboxController";
	private static readonly string ServerGetMessages = "GetMessages";
	private static readonly string ServerClaimMessage = "ClaimMessage";
	private static readonly string ServerSaveMessageSeenStates = "SetMessageSeenStates";

	/// <summary>
	/// Names of the events this class raises through the app's event manager.
	/// </summary>
	public const string MessageReadStateChangedEvent = "InboxMessageReadStateChanged";
	public const string MessagesExpiredEvent = "InboxMessagesExpired";
	public const string MessageDataRefreshedEvent = "MessageDataRefreshed";
	public const string MarkedDirtyEvent = "MarkedDirty";
	/// <summary>
	/// Options key under which the StatePool built in SetupMessageReadData persists read states of
	/// injected messages.
	/// </summary>
	private const string ReadMessagesPrefsKey = "ReadInboxMessages";

	/// <summary>
	/// Result codes passed to claim callbacks. ClaimMessage casts the server's errorCode straight
	/// to this enum, so Success is -1 and a server code of 0 reads as GeneralError.
	/// </summary>
	public enum Code
	{
		Success = -1,
		GeneralError = 0,
		InvalidMessage = 1,
		MessageExpired = 2,
		NoRewards = 3,
		UnableToDelete = 4,
		MessageNotClaimable = 5,
	}

	/// <summary>
	/// Order applied by GetMessages; None keeps the order of the cached list.
	/// </summary>
	public enum Sorting
	{
		None = 0,
		Ascending = 1,
		Descending = 2,
	}

	/// <summary>
	/// True while at least one claim transaction started here still awaits a response; loads and
	/// seen-state saves are not counted.
	/// </summary>
	public bool TransactionInProgress
	{
		get { return _transactionsInProgress > 0; }
	}

	/// <summary>
	/// Incremented before each claim request and decremented in both its success and its error
	/// callback.
	/// </summary>
	private int _transactionsInProgress = 0;
	private RalveRen _app = null;
	private Profile _profile = null;
	/// <summary>
	/// Server time of the previous OnUpdate, so an expiry is reported only in the tick in which it
	/// happens.
	/// </summary>
	private long _lastTimeExpirationChecked = 0L;
	private List<InboxMessage> _messages = new List<InboxMessage>();
	/// <summary>
	/// Maximum number of messages requested per load; Setup replaces this default with the config
	/// value, clamped to at least 1.
	/// </summary>
	private int _messageLoadLimit = 10;

	/// <summary>
	/// Pending read-state changes of server messages, keyed by id, sent and cleared by
	/// FlushReadData.
	/// </summary>
	private Dictionary<string, bool> _messagesReadSinceLoad = new Dictionary<string, bool>();
	/// <summary>
	/// Ids found newly expired in the latest OnUpdate; the set is rebuilt each tick and passed as
	/// the event payload.
	/// </summary>
	private HashSet<string> _expiredMessages = new HashSet<string>();

	/// <summary>
	/// Starts true so the first GetMessages call loads from the server.
	/// </summary>
	private bool _dirty = true;
	private bool _isLoadingMessages = false;
	/// <summary>
	/// Callbacks waiting for the current or next load; one request in flight serves all of them.
	/// </summary>
	private List<Action> _loadCallbacks = new List<Action>();
	/// <summary>
	/// Persisted read states of injected messages, created in Setup and set to null in Teardown.
	/// </summary>
	private StatePool<bool> _injectedMessagesReadData = null;
	/// <summary>
	/// Reward arrays per leaderboard id, set by UpdateClaimableLeaderboards and read when a
	/// leaderboard claim message is built.
	/// </summary>
	private Json.Value _claimableLeaderboards = Json.Factory.CreateObject();

	public void Setup(RalveRen app, Profile profile)
	{
		_app = app;
		_profile = profile;

		// A configured limit of 0 or less becomes 1, e.g. Math.Max(1, 0) = 1.
		_messageLoadLimit = Math.Max(1, _app.GetGlobalConfig().inboxSettings.messageLoadLimit);

		// The pool takes the options and event managers from _app, so it is built after _app is
		// assigned.
		SetupMessageReadData();
	}

	public void Teardown()
	{
		// Runs before the references are dropped because FlushReadData needs _profile; if the
		// profile is not Ready, the pending states are not sent.
		FlushReadData();
		TeardownMessageReadData();

		_app = null;
		_profile = null;
	}

	public bool ReloadData()
	{
		return true;
	}

	public void MarkDirty()
	{
		// The next LoadMessages call then sends a request even without forceReload.
		_dirty = true;

		// With no app attached the flag is still set; only the event is skipped.
		if (null != _app)
		{
			_app.GetEventManager().TriggerEvent(new ObjectEvent(MarkedDirtyEvent, null));
		}
	}

	public bool MessageIsCollectible(InboxMessage message)
	{
		// get rid of the display of the collectible icon for all non-claimable messages
		switch (message.Type)
		{
		case InboxMessage.MessageType.ClaimableMessage:
		case InboxMessage.MessageType.PvPLeagueClaim:
			return message.HasRewards;
		case InboxMessage.MessageType.LeaderboardClaim:
			return _profile != null && _profile.LeaderboardManager.CanCollect();
		default:
			return false;
		}
	}

	/// <summary>
	/// Same rules as MessageIsCollectible, except that any other type has a call to action when it
	/// carries a non-empty TargetUri.
	/// </summary>
	public bool MessageHasCallToAction(InboxMessage message)
	{
		switch (message.Type)
		{
		case InboxMessage.MessageType.ClaimableMessage:
		case InboxMessage.MessageType.PvPLeagueClaim:
			return message.HasRewards;
		case InboxMessage.MessageType.LeaderboardClaim:
			return _profile != null && _profile.LeaderboardManager.CanCollect();
		default:
			return !string.IsNullOrEmpty(message.TargetUri);
		}
	}

	/// <summary>
	/// Runs the action only for a message not yet expired at ServerTime.Now; expired messages
	/// report GeneralError. onComplete may be null. For a plain message with an empty TargetUri, or
	/// with no app attached, it is not called at all.
	/// </summary>
	public void HandleMessageCallToAction(InboxMessage message, Action<bool, Code> onComplete)
	{
		if (!message.HasExpired(ServerTime.Now))
		{
			switch (message.Type)
			{
			case InboxMessage.MessageType.ClaimableMessage:
			case InboxMessage.MessageType.PvPLeagueClaim:
				ClaimMessage(message, onComplete);
				return;
			case InboxMessage.MessageType.LeaderboardClaim:
				if (_profile != null)
				{
					// Claims the collectible the leaderboard manager reports now, not one taken
					// from the message.
					var collectible = _profile.LeaderboardManager.GetCollectible();

					var parms = new Json.Builder();
					parms["LeaderboardId"] = collectible.id;

					// Counted so TransactionInProgress stays true until one of the two callbacks
					// runs.
					++_transactionsInProgress;
					_profile.SendProfileTransaction(LeaderboardManagerV2.LeaderboardController, LeaderboardManagerV2.ClaimRewardAction, parms,
					(response) =>
					{
						--_transactionsInProgress;

						// remove the original message, we'll inject a new one with the updated reward state
						RemoveMessage(message);
						message.MarkClaimed();

						// Rebuilds the leaderboard message from the manager's state after the
						// claim. If the manager still reports a collectible, a new message is
						// appended and a refresh event is queued; otherwise nothing replaces the
						// removed message.
						if (InjectLeaderboardClaims(_app.GetGlobalConfig().inboxSettings, ServerTime.Now, _app.GetLocalizationManager(), _profile.LeaderboardManager, _messages))
						{
							_app.GetEventManager().QueueEvent(new ObjectEvent(MessageDataRefreshedEvent, null));
						}

						if (onComplete != null)
						{
							onComplete(true, Code.Success);
						}

					},
					(errorResponse) =>
					{
						--_transactionsInProgress;

						if (onComplete != null)
						{
							onComplete(false, Code.GeneralError);
						}
					}, true);
				}
				else if (onComplete != null)
				{
					onComplete(false, Code.GeneralError);
				}
				break;
			// Any other type hands its TargetUri to the URL handler and reports success once that
			// call returns.
			default:
				// do some simple URL handling
				if ((null != _app) && !string.IsNullOrEmpty(message.TargetUri))
				{
					_app.GetURLHandler().HandleURL(message.TargetUri);

					if (onComplete != null)
					{
						onComplete(true, Code.Success);
					}
				}
				break;
			}
		}
		else if (onComplete != null)
		{
			onComplete(false, Code.GeneralError);
		}
	}

	/// <summary>
	/// Sends a claim request for a server message; with no profile it fails at once with
	/// GeneralError. The server's success flag decides the result, and its errorCode is passed on
	/// as a Code.
	/// </summary>
	public void ClaimMessage(InboxMessage message, Action<bool, Code> onComplete)
	{
		if (_profile != null)
		{
			var parms = Factory.CreateObject();
			parms["messageId"] = Factory.CreateString(message.ID);

			++_transactionsInProgress;
			_profile.SendProfileTransaction(ServerInboxController, ServerClaimMessage, parms,
			(response) =>
			{
				--_transactionsInProgress;

				bool success = response["success"].AsBoolean;
				if (success)
				{
					// The message leaves the cached list and is marked claimed, so GetMessages
					// filters it out even where a caller still holds it.
					RemoveMessage(message);
					message.MarkClaimed();
				}

				if (onComplete != null)
				{
					onComplete(success, (Code)response["errorCode"].AsInt);
				}
			},
			(errorResponse) =>
			{
				--_transactionsInProgress;

				if (onComplete != null)
				{
					onComplete(false, Code.GeneralError);
				}
			}, true);
		}
		else if (onComplete != null)
		{
			onComplete(false, Code.GeneralError);
		}
	}

	public void GetMessages(long now, Action<List<InboxMessage>> onComplete, Sorting sorting, params InboxMessage.MessageType[] types)
	{
		GetMessages(false, now, onComplete, sorting, types);
	}

	/// <summary>
	/// Only messages of the listed types are returned, so passing no types yields an empty list.
	/// Messages expired at the given now, and claimed ones, are also excluded.
	/// </summary>
	public void GetMessages(bool forceReload, long now, Action<List<InboxMessage>> onComplete, Sorting sorting, params InboxMessage.MessageType[] types)
	{
		var lookup = new HashSet<InboxMessage.MessageType>();
		for (int i = 0; i < types.Length; i++)
			lookup.Add(types[i]);

		// The filter runs in the load callback. It therefore sees the list from the load that was
		// in flight or just completed, or the previous list if that load failed.
		LoadMessages(forceReload, now, () =>
		{
			var items = _messages.Where(x => lookup.Contains(x.Type) && !x.HasExpired(now) && !x.WasClaimed).ToList();

			// pre-sort the list by client side priority
			if (Sorting.None != sorting)
			{
				// A stable sort keeps the cached order among messages that compare equal.
				items.StableInsertionSort(new InboxMessage.SortingComparer(Sorting.Ascending == sorting, false));
			}

			onComplete(items);
		});
	}

	/// <summary>
	/// Counts unseen messages among those GetMessages would return, loading first if needed.
	/// </summary>
	public void GetUnreadMessagesCount(bool forceReload, long now, Action<int> onComplete, params InboxMessage.MessageType[] types)
	{
		GetMessages(forceReload, now, (List<InboxMessage> messages) =>
		{
			onComplete(GetUnreadMessagesCountIn(messages));
		}, Sorting.None, types);
	}

	/// <summary>
	/// Counts messages whose Seen flag is false; an empty list gives 0.
	/// </summary>
	public int GetUnreadMessagesCountIn(List<InboxMessage> messages)
	{
		int count = 0;

		// count unread messages
		for (int i = 0; i < messages.Count; ++i)
		{
			if (!messages[i].Seen)
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Marks the message and records the change. Injected messages write to the persisted pool,
	/// whose callback queues the read-state event with the id. Server messages queue that event
	/// with the message itself.
	/// </summary>
	public void SetMessageReadState(InboxMessage message, bool read)
	{
		string msg_id = message.ID;

		message.MarkSeen(read);

		if (message.Injected)
		{
			// injected messages are partially persisted
			_injectedMessagesReadData.Set(msg_id, read);
		}
		else
		{
			// track message read states since we last loaded so we can flush to disk
			// only track the messages which were changed, not ones which we have new state for, but then toggle back to the original state
			if (message.Seen != message.OriginalSeen)
			{
				// Example: a message loaded unseen and marked read stores true; marking it unread
				// again matches OriginalSeen and removes the entry, so nothing is sent for it.
				_messagesReadSinceLoad[msg_id] = read;
			}
			else
			{
				_messagesReadSinceLoad.Remove(msg_id);
			}

			_app.GetEventManager().QueueEvent(new ObjectEvent(MessageReadStateChangedEvent, message));
		}
	}

	/// <summary>
	/// Injected messages read from the persisted pool, created with a default of false; server
	/// messages use their Seen flag.
	/// </summary>
	public bool WasMessageRead(InboxMessage message)
	{
		if (message.Injected)
		{
			return _injectedMessagesReadData.Get(message.ID);
		}

		return message.Seen;
	}

	/// <summary>
	/// The JSON payload is built inside SaveMessageSeenStates before the Clear runs, so the request
	/// still carries every pending state. When the profile is not Ready, the changes stay pending
	/// for a later flush.
	/// </summary>
	public void FlushReadData(Action<bool> onComplete = null)
	{
		if (_profile.Ready)
		{
			SaveMessageSeenStates(_messagesReadSinceLoad, onComplete);
			_messagesReadSinceLoad.Clear();
		}
	}

	/// <summary>
	/// Sends one transaction carrying all states as an object of id to boolean; with no states
	/// nothing is sent and onComplete is not called.
	/// </summary>
	void SaveMessageSeenStates(Dictionary<string, bool> messageStates, Action<bool> onComplete)
	{
		if (messageStates.Count > 0)
		{
			var parms = Factory.CreateObject();
			var messageStatesJSON = Factory.CreateObject();
			foreach (var state in messageStates)
			{
				messageStatesJSON[state.Key] = Factory.CreateBoolean(state.Value);
			}
			parms["messageStates"] = messageStatesJSON;

			_profile.SendProfileTransaction(ServerInboxController, ServerSaveMessageSeenStates, parms,
			(response) =>
			{
				if (onComplete != null)
				{
					onComplete(true);
				}
			},
			(errorResponse) =>
			{
				if (onComplete != null)
				{
					onComplete(false);
				}
			}, false);
		}
	}

	/// <summary>
	/// A message is reported only when it is expired now but was not at the previous check, so each
	/// expiry raises one event rather than one per tick.
	/// </summary>
	public void OnUpdate()
	{
		long now = ServerTime.Now;

		// recompute states every tick in case there are any new expirations we need to know about
		_expiredMessages.Clear();
		for (int i = 0; i < _messages.Count; ++i)
		{
			if (_messages[i].DoesExpire && !_messages[i].HasExpired(_lastTimeExpirationChecked) && _messages[i].HasExpired(now))
			{
				_expiredMessages.Add(_messages[i].ID);
			}
		}

		if (_expiredMessages.Count > 0)
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(MessagesExpiredEvent, _expiredMessages));
		}

		_lastTimeExpirationChecked = now;
	}

	private bool RemoveMessage(InboxMessage message)
	{
		return _messages.Remove(message);
	}

	/// <summary>
	/// Registers onComplete, then sends a request only when the cache is dirty or a reload is
	/// forced and none is already in flight. A callback added during a load waits for that load,
	/// and with a clean cache waiting callbacks run at once. The dirty flag is cleared before
	/// sending and set again on any failure.
	/// </summary>
	private void LoadMessages(bool forceReload, long now, Action onComplete = null)
	{
		if (onComplete != null)
		{
			_loadCallbacks.Add(onComplete);
		}

		if (_dirty || forceReload)
		{
			_dirty = false;

			if (!_isLoadingMessages)
			{
				_isLoadingMessages = true;

				var parms = Factory.CreateObject();
				parms["limit"] = Factory.CreateInt(_messageLoadLimit);

				// The now given by the caller that started the load is the one used to build
				// injected messages.
				_profile.SendProfileTransaction(ServerInboxController, ServerGetMessages, parms,
				(response) =>
				{
					// A response without a messages object counts as a failure and leaves the
					// previous list in place.
					var valid = response["messages"].IsObject;
					if (valid)
					{
						// grab the inbox settings now before messages get parsed
						GlobalConfigManager.InboxSettings settings = _app.GetGlobalConfig().inboxSettings;
						LocalizationManager loc = _app.GetLocalizationManager();

						// deserialize the messages and convert to a flattened collection
						_messages = Json.Converter.AsObjectDictionary(response["messages"], InboxMessage.Parse).Values.ToList();

						// inject any data into the stream now
						InjectEvents(_app, now, settings, loc, _messages);
						InjectLoginBonuses(settings, now, loc, _app.GetLoginRewardManager(), _messages);
						InjectLeaderboardClaims(settings, now, loc, _profile.LeaderboardManager, _messages);

						// garbage collect the injected read data so the storage doesn't just grow over time
						_injectedMessagesReadData.GarbageCollect(_messages.Select(x => x.ID).ToArray());

						_app.GetEventManager().QueueEvent(new ObjectEvent(MessageDataRefreshedEvent, null));
					}
					else
					{
						// something went wrong during processing, make sure we try again next attempt
						MarkDirty();
					}

					_isLoadingMessages = false;
					// Callbacks run on both success and failure, so every waiting caller gets an
					// answer.
					InvokeAndClearLoadCallbacks();
				},
				(errorResponse) =>
				{
					// something went wrong during processing, make sure we try again next attempt
					MarkDirty();

					_isLoadingMessages = false;
					InvokeAndClearLoadCallbacks();
				}, false);
			}
		}
		else
		{
			// we were already caught up apparently
			if (!_isLoadingMessages)
			{
				InvokeAndClearLoadCallbacks();
			}
		}
	}

	private void InvokeAndClearLoadCallbacks()
	{
		// enumerate all cached callbacks, we need to localize the list in case any new callbacks come in during the completion
		var callbacks = _loadCallbacks;
		_loadCallbacks = new List<Action>();
		for (int i = 0; i < callbacks.Count; ++i)
		{
			callbacks[i]();
		}
		callbacks.Clear();
	}

	#region Automated Message Injection
	/// <summary>
	/// Builds the pool that persists injected read states under ReadMessagesPrefsKey with default
	/// false, converting to and from JSON booleans; its change callback queues the read-state event
	/// with the message id.
	/// </summary>
	private void SetupMessageReadData()
	{
		_injectedMessagesReadData = new StatePool<bool>(
			_app.GetOptionsManager(),
			ReadMessagesPrefsKey,
			false,
			Factory.CreateBoolean,
			(Json.Value json) => { return json.AsBoolean; },
			(string key, bool _state) =>
			{
				_app.GetEventManager().QueueEvent(new ObjectEvent(MessageReadStateChangedEvent, key));
			}
		);
	}

	private void TeardownMessageReadData()
	{
		_injectedMessagesReadData = null;
	}

	/// <summary>
	/// Input that is not an object is ignored and the previous data stays.
	/// </summary>
	public void UpdateClaimableLeaderboards(Json.Value json)
	{
		if (json.IsObject)
		{
			_claimableLeaderboards = json;
		}
	}

	/// <summary>
	/// Returns the reward array stored for the id, or an empty array when there is none or the
	/// stored value is not an array.
	/// </summary>
	private Json.Value GetClaimableLeaderboardRewards(string leaderboardId)
	{
		Json.Value rewards = null;
		if (_claimableLeaderboards != null)
		{
			rewards = _claimableLeaderboards[leaderboardId];
			if (!rewards.IsArray)
			{
				rewards = null;
			}
		}
		return rewards ?? Json.Factory.CreateArray();
	}

	/// <summary>
	/// Adds event messages for each of the three watchtower rooms that meets its requirements and
	/// is activated; with no watchtower state nothing is added.
	/// </summary>
	private void InjectEvents(RalveRen app, long now, GlobalConfigManager.InboxSettings settings, LocalizationManager loc, List<InboxMessage> items)
	{
		var watchtowerState = BaseRoomUIController.GetWatchtowerState();
		if (null != watchtowerState)
		{
			// current event inject
			var eventRoom = watchtowerState.GetRoom(LiveEventsWatchtowerRoom.RoomName) as LiveEventsWatchtowerRoom;

			if (null != eventRoom)
			{
				if (WatchtowerRoom.RequirementState.Met == eventRoom.PlayerMeetsRoomRequirements() && eventRoom.IsActivated())
				{
					AddEventInbox(app, now, settings, loc, items, CampaignSubType.None);
				}
			}

			// Character Event inbox
			var charEventRoom = watchtowerState.GetRoom(CharacterEventsRoom.RoomName) as CharacterEventsRoom;

			if (null != charEventRoom)
			{
				if (WatchtowerRoom.RequirementState.Met == charEventRoom.PlayerMeetsRoomRequirements() && charEventRoom.IsActivated())
				{
					AddEventInbox(app, now, settings, loc, items, CampaignSubType.CharacterEvent);
				}
			}

			// Legendary Event inbox
			var legendaryEventRoom = watchtowerState.GetRoom(LegendaryEventsRoom.RoomName) as LegendaryEventsRoom;

			if (null != legendaryEventRoom)
			{
				if (WatchtowerRoom.RequirementState.Met == legendaryEventRoom.PlayerMeetsRoomRequirements() && legendaryEventRoom.IsActivated())
				{
					AddEventInbox(app, now, settings, loc, items, CampaignSubType.LegendaryEvent);
				}
			}
		}
	}

	/// <summary>
	/// Walks the sorted events. Each event in the leading run of events open at now becomes a
	/// current-event message that expires when the event's current state ends. The first event
	/// after that run becomes one upcoming-event message without expiry. Example: A open, B open, C
	/// not open give current messages for A and B and an upcoming one for C.
	/// </summary>
	private void AddEventInbox( RalveRen app, long now, GlobalConfigManager.InboxSettings settings, LocalizationManager loc, List<InboxMessage> items, CampaignSubType campaignSubType ) {
		// we need to iterate once into the future to ensure we don't get the wrong events when transitioning between one event to the next
		ScheduledEventsList sortedEvents = app.GetCampaignManager().ScheduleManager.GetCachedSortedScheduledEvents(EventUtils.CacheIdForCampaignSubType(campaignSubType), now, campaignSubType);
		var events = sortedEvents.Data;
		if (events.Count > 0)
		{
			int i = 0;
			// The loop runs even when current events are not injected, because i must end at the
			// first event that is not open.
			for (; i < events.Count && events[i].IsEventOpen(now); ++i)
			{
				if (settings.injectCurrentEvents)
				{
					var scevent = events[i];
					var bld = new Json.Builder();
					var id = EventSeenTracking.CreateIdForScheduledEvent(scevent);

					var name = loc.T(scevent.Map.Name);
					var desc = loc.T(scevent.Map.Description);

					bld["subject"] = loc.T("tf_current_event_subject", "name", name);
					bld["header"] = loc.T("tf_current_event_header", "name", name);
					bld["body"] = loc.T("tf_current_event_body", "name", name, "desc", desc);
					bld["from"] = settings.injectedEventMessages.from;
					bld["timestamp"] = now;
					bld["expirationDate"] = now + scevent.GetTimeRemainingForCurrentState(now);
					bld["image"] = scevent.Map.InboxImage;
					bld["uri"] = EventSelectionMenuUIController.GetCampaignSubTypeUiUri( campaignSubType );
					bld["id"] = id;
					bld["type"] = InboxMessage.MessageType.Event.ToString();
					bld["buttonLabel"] = loc.T(settings.injectedEventMessages.buttonLabel);
					bld["priority"] = settings.injectedEventMessages.priority;
					// Seen comes from the persisted pool, so the read state survives reloads while
					// the id built for the event stays the same.
					bld["seen"] = _injectedMessagesReadData.Get(id);

					var msg = InboxMessage.Parse(bld);
					msg.MarkInjected();
					items.Add(msg);
				}
			}

			// if these is something upcoming in the future, add that to the list too
			if (settings.injectUpcomingEvents && i < events.Count)
			{
				var scheduledEvent = events[i];
				var bld = new Json.Builder();
				var id = EventSeenTracking.CreateIdForScheduledEvent(scheduledEvent);

				var name = loc.T(scheduledEvent.Map.Name);
				var desc = loc.T(scheduledEvent.Map.Description);

				bld["subject"] = loc.T("tf_upcoming_event_subject", "name", name);
				bld["header"] = loc.T("tf_upcoming_event_header", "name", name);
				bld["body"] = loc.T("tf_upcoming_event_body", "name", name, "desc", desc);
				bld["from"] = settings.injectedEventMessages.from;
				bld["timestamp"] = now;
				bld["expirationDate"] = 0;
				bld["image"] = scheduledEvent.Map.InboxImage;
				bld["uri"] = EventSelectionMenuUIController.GetCampaignSubTypeUiUri( campaignSubType );
				bld["id"] = id;
				bld["type"] = InboxMessage.MessageType.UpcomingEvent.ToString();
				bld["buttonLabel"] = loc.T(settings.injectedEventMessages.buttonLabel);
				bld["priority"] = settings.injectedEventMessages.priority;
				bld["seen"] = _injectedMessagesReadData.Get(id);

				var msg = InboxMessage.Parse(bld);
				msg.MarkInjected();
				items.Add(msg);
			}
		}
	}

	/// <summary>
	/// Adds a message for the current month's login bonuses that expires at the next reset. When
	/// the reset is within the configured notice days, it also adds one announcing next month's.
	/// </summary>
	private void InjectLoginBonuses(GlobalConfigManager.InboxSettings settings, long now, LocalizationManager loc, LoginRewardManager manager, List<InboxMessage> items)
	{
		long resetTime = manager.GetTimeRemainingUntilReset(now);
		var currentMonth = now.FromUnixTime();

		if (settings.injectCurrentLoginBonuses)
		{
			// Month runs from 1 to 12 while the enum index starts at 0, hence the minus one.
			string month = loc.T("tf_" + ((LoginRewardManager.Month)(currentMonth.Month - 1)).ToString());

			var bld = new Json.Builder();
			// The id includes the reset time, so each reset period gets a new id and thus a fresh
			// unread message.
			var id = "lobo-" + month + "-" + (now + resetTime);
			bld["subject"] = loc.T("tf_current_login_bonuses_subject", "month", month);
			bld["header"] = loc.T("tf_current_login_bonuses_header", "month", month);
			bld["body"] = loc.T("tf_current_login_bonuses_body", "month", month);
			bld["from"] = settings.injectedLoginBonusMessages.GetFrom(loc);
			bld["timestamp"] = TimeHelpers.GetStartOfMonthFor(now, 0);
			bld["expirationDate"] = now + resetTime;
			bld["image"] = string.Empty;
			bld["uri"] = "dccl://watchtower?room=loginbonuses";
			bld["buttonLabel"] = loc.T(settings.injectedLoginBonusMessages.buttonLabel);
			bld["id"] = id;
			bld["type"] = InboxMessage.MessageType.LoginBonus.ToString();
			bld["priority"] = settings.injectedLoginBonusMessages.priority;
			bld["seen"] = _injectedMessagesReadData.Get(id);

			var msg = InboxMessage.Parse(bld);
			msg.MarkInjected();
			items.Add(msg);
		}

		if (settings.injectUpcomingLoginBonuses)
		{
			long delta = DateTimeSpanUtils.SecondsInDay * settings.daysNoticeOfUpcomingLoginBonuses;
			// Example: with 3 days notice, the message appears once the reset is at most three
			// days away, and its timestamp is the reset time minus those three days.
			if (resetTime <= delta)
			{
				var month = loc.T("tf_" + ((LoginRewardManager.Month)(currentMonth.AddMonths(1).Month - 1)).ToString());

				var bld = new Json.Builder();
				var id = "lobo-" + month + "-" + (now + resetTime);
				bld["subject"] = loc.T("tf_upcoming_login_bonuses_subject", "month", month);
				bld["header"] = loc.T("tf_upcoming_login_bonuses_header", "month", month);
				bld["body"] = loc.T("tf_upcoming_login_bonuses_body", "month", month);
				bld["from"] = settings.injectedLoginBonusMessages.GetFrom(loc);
				bld["timestamp"] = now + resetTime - delta;
				bld["expirationDate"] = 0;
				bld["image"] = string.Empty;
				bld["uri"] = string.Empty;
				bld["buttonLabel"] = string.Empty;
				bld["id"] = id;
				bld["type"] = InboxMessage.MessageType.UpcomingLoginBonus.ToString();
				bld["priority"] = settings.injectedLoginBonusMessages.priority;
				bld["seen"] = _injectedMessagesReadData.Get(id);

				var msg = InboxMessage.Parse(bld);
				msg.MarkInjected();
				items.Add(msg);
			}
		}
	}

	/// <summary>
	/// Adds one claim message for the manager's current collectible when injection is on and a
	/// collectible exists, and returns whether it did. The id comes from the leaderboard id, so the
	/// read state follows that leaderboard.
	/// </summary>
	private bool InjectLeaderboardClaims(GlobalConfigManager.InboxSettings settings, long now, LocalizationManager loc, LeaderboardManagerV2 manager, List<InboxMessage> items)
	{
		if (settings.injectLeaderboardClaims && manager.CanCollect())
		{
			var bld = new Json.Builder();
			var collectible = manager.GetCollectible();

			var name = loc.T(collectible.name);

			var id = "lebo-" + collectible.id;
			bld = new Json.Builder();
			bld["subject"] = loc.T("tf_inbox_claim_leaderboard_subject", "name", name);
			bld["header"] = loc.T("tf_inbox_claim_leaderboard_header", "name", name);
			bld["body"] = loc.T("tf_inbox_claim_leaderboard_body", "name", name, "rank", collectible.userRank.ToString(), "percentile", LeaderboardManagerV2.GetRankPercentile(collectible.userRank, collectible.count));
			bld["from"] = settings.injectedLeaderboardClaimMessages.GetFrom(loc);
			bld["timestamp"] = now;
			bld["expirationDate"] = 0;
			bld["image"] = string.Empty;
			bld["rewards"] = new Json.Builder(GetClaimableLeaderboardRewards(collectible.id));
			bld["uri"] = string.Empty;
			bld["buttonLabel"] = loc.T(settings.injectedLeaderboardClaimMessages.buttonLabel);
			bld["id"] = id;
			bld["type"] = InboxMessage.MessageType.LeaderboardClaim.ToString();
			bld["priority"] = settings.injectedLeaderboardClaimMessages.priority;
			bld["seen"] = _injectedMessagesReadData.Get(id);

			var msg = InboxMessage.Parse(bld);
			msg.MarkInjected();
			items.Add(msg);

			return true;
		}
		return false;
	}
	#endregion
}
