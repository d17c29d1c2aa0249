/*
 * Keeps a local message buffer for each subscribed chat channel, ordered by message index. The
 * buffer is filled from three sources: poll replies, the reply to a sent message, and text frames
 * on a per-channel WebSocket. Requests go out through an IChatServiceProvider, and its reply
 * callbacks create, update or tear down the ChatChannel entries in _activeChannels, which exist
 * only after a subscribe succeeds. Listeners on a channel are told which buffer range holds new
 * messages whenever any source adds some. Setup must run before any other call because it creates
 * the channel list, and Teardown releases every channel's socket and drops all references.
 */
using System;
using System.Collections.Generic;

public sealed class ChatChannelManager
{
	/// <summary>
	/// Holds one channel's state: its ID, the socket ID and handle while realtime is on, a message
	/// buffer kept sorted by ChatMessage index, and the listeners told of additions.
	/// </summary>
	private sealed class ChatChannel : IAlvitiaWebSocketEventListener
	{
		private string _channelID;
		private string _chatSocketID;
		private AlvitiaWebSocketHandle _webSocketHandle;

		private List<ChatMessage> _chatBuffer;
		private List<IChatChannelListener> _listeners;

		public ChatChannel(string channelID, int bufferSize)
		{
			_channelID = channelID;
			_chatSocketID = null;
			_webSocketHandle = null;

			// bufferSize sets only the list's starting capacity, not a limit on how many messages
			// it holds.
			_chatBuffer = new List<ChatMessage>(bufferSize);
			_listeners = new List<IChatChannelListener>();
		}

		public string ChannelID { get { return _channelID; } }
		/// <summary>
		/// The buffer is sorted ascending by index, so the last element has the highest index; an
		/// empty buffer reports 0 for this and for both timestamps.
		/// </summary>
		public long LastSeenIndex { get { return _chatBuffer.Count > 0 ? _chatBuffer[_chatBuffer.Count - 1].index : 0; } }
		public long LastSeenTimestamp { get { return _chatBuffer.Count > 0 ? _chatBuffer[_chatBuffer.Count - 1].timestamp : 0; } }
		public long FirstSeenTimestamp { get { return _chatBuffer.Count > 0 ? _chatBuffer[0].timestamp : 0; } }
		public string ChatSocketID { get { return _chatSocketID; } }
		public List<ChatMessage> ChatBuffer { get { return _chatBuffer; } }

		public void AddListener(IChatChannelListener listener) { _listeners.Add(listener); }
		public void RemoveListener(IChatChannelListener listener) { _listeners.Remove(listener); }
		public void RemoveAllListeners() { _listeners.Clear(); }

		/// <summary>
		/// Releases the socket first, then nulls the buffer and the listener list; after this, any
		/// member that touches those lists would throw, so the channel must not be used again.
		/// </summary>
		public void Teardown(AlvitiaNet inet)
		{
			UnregisterChatSocket(inet);
			_chatBuffer.Clear();
			_chatBuffer = null;
			_channelID = null;
			_chatSocketID = null;
			_listeners.Clear();
			_listeners = null;
		}

		public void AddNewChatMessage(Json.Value message)
		{
			// A message whose index is already in the buffer is ignored, so the same message
			// reaching here from a send reply and from a socket frame is stored once.
			if(!message.IsEmpty)
			{
				long index = message["index"].AsInt;
				int foundIndex = _chatBuffer.FindLastIndex(x => x.index == index);
				if(foundIndex < 0)
				{
					ChatMessage chatMessage = ChatMessage.FromJson(message);
					_chatBuffer.Add(chatMessage);
                    // After appending, the list is re-sorted and the new message's position is
                    // looked up again, so listeners get its sorted position; for example, buffer
                    // indices 3 and 5 plus a new 4 puts it at position 1, which is reported as (1,
                    // 1).
                    _chatBuffer.Sort();
                    NotifyNewMessages(_chatBuffer.FindIndex(x => x.index == index), 1);
				}
			}
		}

		public void AddNewChatMessages(Json.Value messages)
		{
			if(!messages.IsEmpty)
			{
				int size = messages.Size;
				// Capacity is raised once to fit the whole batch before the loop appends.
				_chatBuffer.Capacity = _chatBuffer.Count + size;

				int oldcount = _chatBuffer.Count;
				List<long> newIndices = new List<long>();

				messages.ForeachArray((int i, Json.Value m) => {
					// Batch entries may be JSON objects or strings holding JSON, and strings are
					// parsed first; the duplicate check also sees entries added earlier in the
					// same batch.
					Json.Value json = m.IsString ? Json.Parser.Parse(m.AsString) : m;
					long index = json["index"].AsInt;
					int foundIndex = _chatBuffer.FindLastIndex(x => x.index == index);
					if(foundIndex < 0)
					{
						ChatMessage chatMessage = ChatMessage.FromJson(json);
						_chatBuffer.Add(chatMessage);
						newIndices.Add(index);
					}
				});

                //NOTE: The message index determines the chat buffer order. Messages may
                // be not necessarily be sorted by index when we receive them in batch form
                // due to latency. Therefore we need to sort the list to avoid typing out-of-sync.
                if (_chatBuffer.Count != oldcount)
                {
                    _chatBuffer.Sort();
                    // New messages all after the old ones are one range; otherwise each is told
                    // apart, in buffer order.
                    int first = _chatBuffer.FindIndex(x => newIndices.Contains(x.index));
                    // For example, old indices 1,2,3 plus new 4,5 gives first = 3 = oldcount, so
                    // one call (3, 2) is made; old 1,3,5 plus new 2 sorts to 1,2,3,5, so first = 1
                    // and the single call is (1, 1).
                    if (first == oldcount)
                        NotifyNewMessages(oldcount, _chatBuffer.Count - oldcount);
                    else
                        for (int i = first; i < _chatBuffer.Count; i++)
                            if (newIndices.Contains(_chatBuffer[i].index))
                                NotifyNewMessages(i, 1);
                }
            }
		}

		/// <summary>
		/// Acquires a WebSocket, registers this channel for socket events, then connects to the
		/// chat broadcast host with its path set to the socket ID, so each channel connects on its
		/// own path.
		/// </summary>
		public void RegisterChatSocket(AlvitiaNet inet, string chatSocketID)
		{
			_chatSocketID = chatSocketID;

            inet.SocketEngine.AcquireWebSocket(AlvitiaSocketAddressType.IPv4, ref _webSocketHandle);
			inet.SocketEngine.AddWebSocketEventListener(this);

			AlvitiaHost host;
			inet.Endpoint.TryGetServiceHost(AlvitiaServices.ChatBroadcast, out host);
			host.path = chatSocketID;
			_webSocketHandle.Socket.Connect(host);
		}

        /// <summary>
        /// Clearing the socket ID is what RequestRealtime checks before releasing a socket; event
        /// delivery is stopped before the handle is released.
        /// </summary>
        public void UnregisterChatSocket(AlvitiaNet inet)
        {
            _chatSocketID = null;
            inet.SocketEngine.RemoveWebSocketEventListener(this);
            inet.SocketEngine.ReleaseWebSocket(ref _webSocketHandle);
        }

		// IAlvitiaWebSocketEventListener:
		public void HandleWebSocketEvent(AlvitiaWebSocketEvent evt)
		{
			// Only events for this channel's own socket are handled, since other channels' sockets
			// report through the same socket engine.
			if(evt.socketId == _webSocketHandle.SocketID)
			{
				switch(evt.type)
				{
					case AlvitiaWebSocketEventType.Connected:
						break;

					case AlvitiaWebSocketEventType.Open:
						break;

					case AlvitiaWebSocketEventType.Closed:
						break;

					case AlvitiaWebSocketEventType.Text:
						// A text frame carries one message as JSON; parse or add failures are
						// logged and dropped, so one bad frame does not stop event handling. The
						// connection-state cases need no action here.
						string text = evt.data as string;
						try
						{
							Json.Value json = Json.Parser.Parse(text);
							AddNewChatMessage(json);
						}
						catch(System.Exception e)
						{
							LoggingManager.Log(e.Message);
						}
						break;

					case AlvitiaWebSocketEventType.Binary:
						break;
				}
			}
		}

        /// <summary>
        /// Listeners receive the live buffer list itself, plus the start position and count of the
        /// new entries within it.
        /// </summary>
        private void NotifyNewMessages(int newMessageIndex, int newMessageCount)
        {
            int count = _listeners.Count;
			for(int i = 0; i < count; i++)
			{
				IChatChannelListener listener = _listeners[i];
				listener.OnMessageReceived(_chatBuffer, newMessageIndex, newMessageCount);
			}
        }

        /// <summary>
        /// Replays the whole buffer as new, as (0, Count), to every listener, so a listener can
        /// redraw from all stored messages; with no listeners it does nothing.
        /// </summary>
        public void NotifyMessages()
        {
            if( _listeners.Count > 0 )
            {
                int count = _listeners.Count;
                for(int i = 0; i < count; i++)
                {
                    IChatChannelListener listener = _listeners[i];
                    listener.OnMessageReceived(_chatBuffer, 0, _chatBuffer.Count);
                }
            }
        }
	}

	private IChatServiceProvider _chatService;
	private AlvitiaNet _inet;

	private List<ChatChannel> _activeChannels;

    private int _maxChatChannelBufferSize = 128;
    /// <summary>
    /// These refresh times start at the defaults shown and are replaced by any values present in a
    /// subscribe reply.
    /// </summary>
    private float _tickerRefreshTime = 450.0f;
    private float _chatRoomRefreshTime = 50.0f;

    public float TickerRefreshTime { get { return _tickerRefreshTime; } }
    public float ChatRoomRefreshTime { get { return _chatRoomRefreshTime; } }

	public void Setup(BaseApp app, IChatServiceProvider chatService)
	{
		_chatService = chatService;
		_inet = app.GetAlvitiaNet();
		_activeChannels = new List<ChatChannel>();
	}

	public void Teardown()
	{
		_activeChannels.ForEach(x => { x.Teardown(_inet); });
		_activeChannels.Clear();
		_activeChannels = null;
		_inet = null;
		_chatService = null;
	}

	private bool TryGetChannel(string channelID, out ChatChannel channel)
	{
		// Channels are matched by ID; the list holds at most one channel per ID because AddChannel
		// checks before adding.
		channel = _activeChannels.Find(x => x.ChannelID == channelID);
		return (channel == null) ? false : true;
	}

	private void AddChannel(string channelID)
	{
		ChatChannel channel;
		if(!TryGetChannel(channelID, out channel))
		{
			channel = new ChatChannel(channelID, _maxChatChannelBufferSize);
			_activeChannels.Add(channel);
		}
	}

	private void RemoveChannel(string channelID)
	{
		int index = _activeChannels.FindIndex(x => x.ChannelID == channelID);
		if(index >= 0)
		{
			ChatChannel chatChannel = _activeChannels[index];
			chatChannel.Teardown(_inet);
			_activeChannels.RemoveAt(index);
		}
	}

	public void FillChatChannelBuffer(string channelID)
	{
		ChatChannel chatChannel;
		if(TryGetChannel(channelID, out chatChannel))
		{
            chatChannel.NotifyMessages();
        }
	}

	/// <summary>
	/// A listener is added only if ListenerExists returns true and the channel is already
	/// subscribed; otherwise the call does nothing. Adding the same listener twice means it is
	/// notified twice.
	/// </summary>
	public void AddChatListener(string channelID, IChatChannelListener listener)
	{
		ChatChannel chatChannel;
		if(listener.ListenerExists() && TryGetChannel(channelID, out chatChannel))
			chatChannel.AddListener(listener);
	}

	public void RemoveChatListener(string channelID, IChatChannelListener listener)
	{
		ChatChannel chatChannel;
		if(TryGetChannel(channelID, out chatChannel))
			chatChannel.RemoveListener(listener);
	}

	public void RemoveAllChatListeners(string channelID)
	{
		ChatChannel chatChannel;
		if(TryGetChannel(channelID, out chatChannel))
			chatChannel.RemoveAllListeners();
	}

	/// <summary>
	/// Drops any existing local channel first, discarding its buffer, listeners and socket, and
	/// then subscribes anew; the listener is attached only in the success callback, after
	/// AddChannel has created the channel.
	/// </summary>
	public void OpenChat(string channelID, IChatChannelListener listener, Action<string> onSuccess = null, Action<Json.Value> onError = null)
	{
		RemoveChannel(channelID);
        Subscribe(channelID, (ch) =>
        {
            AddChatListener(ch, listener);
            onSuccess?.Invoke(ch);
        }, onError);
    }

	/// <summary>
	/// Without removeChannel, the channel keeps its buffer and stays in the list but loses its
	/// listeners and its socket; with removeChannel, everything is torn down.
	/// </summary>
	public void CloseChat(string channelID, bool removeChannel = false)
	{
		if(removeChannel)
		{
			RemoveChannel(channelID);
		}
		else
		{
			ChatChannel chatChannel;
			if(TryGetChannel(channelID, out chatChannel))
			{
				chatChannel.RemoveAllListeners();
				chatChannel.UnregisterChatSocket(_inet);
			}
		}
	}

	public void Subscribe(string channelID, Action<string> onSuccess, Action<Json.Value> onError)
	{
		// Each refresh time is updated only if its field is present in the reply; the channel ID
		// added comes from the request, not from the reply.
		Action<Json.Value> onSubscribedAction = response => {
			// update refresh rates
			if(!response["TickerRefreshTime"].IsNull){
				_tickerRefreshTime = response["TickerRefreshTime"].AsFloat;
			}
			if(!response["ChatRoomRefreshTime"].IsNull){
				_chatRoomRefreshTime = response["ChatRoomRefreshTime"].AsFloat;
			}

			string subscribedChannelID = channelID;
			AddChannel(subscribedChannelID);

			if(onSuccess != null)
				onSuccess(subscribedChannelID);
		};

		_chatService.Subscribe(channelID, onSubscribedAction, onError);
	}

	public void Unscubscribe(string channelID, Action<string> onSuccess, Action<Json.Value> onError)
    {
		Action<Json.Value> onUnsubscribedAction = response => {
			// Unlike Subscribe, the channel removed here is the one named in the reply's "channel"
			// field, not the requested ID.
			string unsubscribedChannelID = response["channel"].AsString;
			RemoveChannel(unsubscribedChannelID);
			if(onSuccess != null)
				onSuccess(unsubscribedChannelID);
		};

		_chatService.Unsubscribe(channelID, onUnsubscribedAction, onError);
    }

	public void Send(string channelID, string msg, string language, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
		Action<Json.Value> onMessageSentAction = response => {
			// The send reply is treated as the stored message itself, keyed by its "channel"
			// field, and added to that channel's buffer if the channel is open; onSuccess runs
			// even when no local channel matches.
			string channelid = response["channel"].AsString;
			ChatChannel chatChannel;
			if(TryGetChannel(channelid, out chatChannel))
			{
				chatChannel.AddNewChatMessage(response);
			}
			if(onSuccess != null)
				onSuccess(response);
		};

		_chatService.Send(channelID, msg, language, onMessageSentAction, onError);
    }

	public void Poll(string channelID, long lastSeenIndex, int maxMessagesToReturn, Action<long> onSuccess, Action<Json.Value> onError)
    {
		Action<Json.Value> onPollSentActions = response => {

			// A reply that carries an "error" field is routed to onError, even though it arrived
			// through the success path.
			if(response["error"].IsNull == false)
			{
				if(onError != null)
					onError(response);
				return;
			}

			ChatChannel chatChannel;
			// With a local channel, the callback gets the highest stored index after the merge;
			// for example, buffer indices 4 to 9 gives 9, which a caller can pass as the next
			// lastSeenIndex.
			if(TryGetChannel(channelID, out chatChannel))
			{
				// Case 1a: ChatChannel exists, Messages added to buffer
				if(response["messages"].IsNull)
					chatChannel.AddNewChatMessages(response); // messages may be nested in the response top-level
				else
					chatChannel.AddNewChatMessages(response["messages"]);

				// Case 1b: Notify client about buffer fill result (i.e.: new messages added)
				if(onSuccess != null)
					onSuccess(chatChannel.LastSeenIndex);
			}

            else
			// Case 2: No local channel, report the number of messages received
			{
				var count = response.Size;
				if(onSuccess != null)
					onSuccess(count);
			}

		};

		_chatService.Poll(channelID, lastSeenIndex, maxMessagesToReturn, onPollSentActions, onError);
    }

	public void List(Action<string[]> onSuccess, Action<Json.Value> onError)
	{
		Action<Json.Value> onListActions = response => {

			if(onSuccess != null)
			{
				// The reply is converted to a string array of channel IDs; the conversion is
				// skipped when there is no onSuccess.
				string[] channelIDs = Json.Converter.AsStringArray(response);
				onSuccess(channelIDs);
			}
		};

		_chatService.List(onListActions, onError);
	}

	public void Subscriptions(Action<string[]> onSuccess, Action<Json.Value> onError)
	{
		Action<Json.Value> onSubscriptionsActions = response => {

			if(onSuccess != null)
			{
				string[] channelIDs = Json.Converter.AsStringArray(response);
				onSuccess(channelIDs);
			}
		};

		_chatService.Subscriptions(onSubscriptionsActions, onError);
	}

	public void RequestRealtime(string channelID, Action<string, string> onSuccess, Action<Json.Value> onError)
    {
		ChatChannel localChannel;
		// A socket already open on the channel is released before a new one is requested.
		if(TryGetChannel(channelID, out localChannel))
		{
			if(!string.IsNullOrEmpty(localChannel.ChatSocketID))
			{
				localChannel.UnregisterChatSocket(_inet);
			}
		}

		Action<Json.Value> onRequestRealtimeAction = response => {

			// The ChatSocketID is a private identifier for the socket itself.
            // Publicly, clients use the broadcast URL and Channel path identifier
			// to create the channel boundary at the service level.
			string chatSocketID = response.AsString;
			ChatChannel channel;
			// The socket is opened only if the channel still exists when the reply arrives;
			// onSuccess gets the ID either way.
			if(TryGetChannel(channelID, out channel))
			{
				channel.RegisterChatSocket(_inet,chatSocketID);
			}
			if(onSuccess != null)
				onSuccess(channelID, chatSocketID);
		};

		_chatService.RequestRealtime(channelID, onRequestRealtimeAction, onError);
    }
}
