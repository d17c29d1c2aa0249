/*
 * Owns every web socket and plain socket created through it, in two lists. Callers get handle
 * objects that find their socket by ID in those lists on each access, so once a socket is removed
 * the handle returns null rather than the old object. Update, called each frame from AlvitiaNet,
 * drains queued events from every web socket and passes each one to all registered listeners.
 * Setup must run before any other call because it creates the lists. Teardown closes every socket
 * and leaves the lists null.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class AlvitiaSocketEngine
{
	private sealed class AlvitiaWebSocketHandleImpl : AlvitiaWebSocketHandle
	{
		private long _socketId;
		private List<AlvitiaWebSocket> _webSockets;

		public AlvitiaWebSocketHandleImpl(List<AlvitiaWebSocket> webSockets, long socketId)
		{
			this._webSockets = webSockets;
			this._socketId = socketId;
		}

		public long SocketID
		{
			get { return this._socketId; }
		}

		public bool IsValid
		{
			// IsValid only checks that the list and ID are still set; it stays true when the ID is
			// no longer in the list, while Socket then returns null.
			get
			{
				int index;
				return this.GetIndex(out index);
			}
		}

		public AlvitiaWebSocket Socket
		{
			get
			{
				AlvitiaWebSocket bs = null;
				int index;

				if (this.GetIndex(out index) && index >= 0)
				{
					bs = this._webSockets[index];
				}
				
				return bs;
			}
		}

		private bool GetIndex(out int index)
		{
			index = -1;

			bool result = true;

			result &= (this._webSockets != null);
			result &= (this._socketId != AlvitiaWebSocket.InvalidSocketID);

			if (result)
			{
				// The lookup is a linear search on each access, so the handle never holds on to a
				// socket that has been removed.
				index = this._webSockets.FindIndex(x => x.SocketID == this._socketId);
			}

			return result;
		}

		public void Release()
		{
			// After Release, IsValid is false and Socket is null.
			this._socketId = AlvitiaWebSocket.InvalidSocketID;
			this._webSockets = null;
		}
	}

	/// <summary>
	/// Uses the same ID lookup as the web socket handle, over the plain socket list.
	/// </summary>
	private sealed class AlvitiaSocketHandleImpl : AlvitiaSocketHandle
	{
		private long _socketId;
		private List<AlvitiaSocket> _sockets;

		public AlvitiaSocketHandleImpl(List<AlvitiaSocket> webSockets, long socketId)
		{
			this._sockets = webSockets;
			this._socketId = socketId;
		}

		public long SocketID
		{
			get { return this._socketId; }
		}

		public bool IsValid
		{
			get
			{
				int index;
				return this.GetIndex(out index);
			}
		}

		public AlvitiaSocket Socket
		{
			get
			{
				AlvitiaSocket bs = null;
				int index;

				if (this.GetIndex(out index) && index >= 0)
				{
					bs = this._sockets[index];
				}

				return bs;
			}
		}

		private bool GetIndex(out int index)
		{
			index = -1;

			bool result = true;

			result &= (this._sockets != null);
			result &= (this._socketId != AlvitiaSocket.InvalidSocketID);

			if (result)
			{
				index = this._sockets.FindIndex(x => x.SocketID == this._socketId);
			}

			return result;
		}

		public void Release()
		{
			this._socketId = AlvitiaSocket.InvalidSocketID;
			this._sockets = null;
		}
	}

	private List<AlvitiaWebSocket> _activeWebSockets;
	private List<AlvitiaSocket> _activeSockets;
	private List<IAlvitiaWebSocketEventListener> _webSocketEventListeners;

	public int ActiveWebSockets
	{
		get { return this._activeWebSockets.Count; }
	}

	public int ActiveSockets
	{
		get { return this._activeSockets.Count; }
	}

	public void Setup()
	{
		this._activeWebSockets = new List<AlvitiaWebSocket>();
		this._activeSockets = new List<AlvitiaSocket>();
		this._webSocketEventListeners = new List<IAlvitiaWebSocketEventListener>();
	}

	public void Teardown()
	{
		// Web sockets are closed with NoStatus and no reason, and plain sockets with Close.
		// Because the lists are left null, Setup must run again before this engine is used.
		this._webSocketEventListeners.Clear();
		this._webSocketEventListeners = null;

		this._activeWebSockets.ForEach(x => 
		{
			x.Close(AlvitiaWebSocketCloseStatus.NoStatus, null);
		});

		this._activeWebSockets.Clear();
		this._activeWebSockets = null;

		this._activeSockets.ForEach(x => 
		{
			x.Close();
		});

		this._activeSockets.Clear();
		this._activeSockets = null;
	}

	public void Start(AlvitiaNetConfig config)
	{
	}
	
	public void AddWebSocketEventListener(IAlvitiaWebSocketEventListener listener)
	{
		this._webSocketEventListeners.Add(listener);
	}

	public void RemoveWebSocketEventListener(IAlvitiaWebSocketEventListener listener)
	{
		this._webSocketEventListeners.Remove(listener);
	}

	public void RemoveAllWebSocketEventListeners()
	{
		this._webSocketEventListeners.Clear();
	}

	public void Update(float dt)
	{
		// The list is copied once, so sockets added by a listener during dispatch wait for the next
		// Update.
		AlvitiaWebSocket[] sockets = this._activeWebSockets.ToArray();
		int count = sockets.Length;

		for (int i = 0; i < count; i++)
		{
			AlvitiaWebSocket socket = sockets[i];

			// Drains every queued event of one socket before moving on to the next socket.
			while (socket.HasEvents)
			{
				AlvitiaWebSocketEvent ev = socket.NextEvent;

				// The listener list is copied for each event, so a listener can add or remove
				// listeners inside HandleWebSocketEvent without breaking the loop.
				IAlvitiaWebSocketEventListener[] listeners = this._webSocketEventListeners.ToArray();
				int listenerCount = listeners.Length;

				for (int j = 0; j < listenerCount; j++)
				{
					IAlvitiaWebSocketEventListener listener = listeners[j];
					listener.HandleWebSocketEvent(ev);
				}
			}
		}
	}

	public bool AcquireWebSocket(AlvitiaSocketAddressType addressType, ref AlvitiaWebSocketHandle handle)
	{
		// The web socket is only created and registered here, not connected, and the method always
		// returns true.
		AlvitiaWebSocket socket = new AlvitiaWebSocket(addressType);

		this._activeWebSockets.Add(socket);

		AlvitiaWebSocketHandleImpl impl = new AlvitiaWebSocketHandleImpl(this._activeWebSockets, socket.SocketID);
		
		handle = impl;

		return true;
	}

	public void ReleaseWebSocket(ref AlvitiaWebSocketHandle handle)
	{
		AlvitiaWebSocketHandleImpl impl = handle as AlvitiaWebSocketHandleImpl;

		if (impl != null)
		{
			// The socket is removed from the list but not closed here. The handle is then
			// invalidated and the caller's variable is set to null; a null or foreign handle only
			// gets nulled.
			this._activeWebSockets.RemoveAll(x =>
			{
				return (x.SocketID == impl.SocketID);
			});

			impl.Release();
		}

		handle = null;
	}

	public void GetWebSocketStats(List<AlvitiaWebSocketStat> stats)
	{
		// The caller's list is cleared and refilled with one snapshot per active web socket, taken
		// at the time of the call.
		stats.Clear();

		int count = this._activeWebSockets.Count;
		
		for (int i = 0; i < count; i++)
		{
			AlvitiaWebSocket ws = this._activeWebSockets[i];

			AlvitiaWebSocketStat stat = new AlvitiaWebSocketStat
			{
				addressType 	= ws.AddressType,
				bytesReceived 	= ws.BytesReceived,
				bytesSent 		= ws.BytesSent,
				host 			= ws.Host,
				isConnected 	= ws.IsConnected,
				socketId 		= ws.SocketID,
				socketProtocol 	= ws.SocketProtocol,
				state 			= ws.State,
				webSocketKey 	= ws.WebSocketKey,
			};

			stats.Add(stat);
		}
	}

	public bool AcquireSocket(AlvitiaSocketAddressType addressType, AlvitiaSocketProtocolType protocol, AlvitiaHost host, Action onConnect, ref AlvitiaSocketHandle handle)
	{
		AlvitiaSocket socket = new AlvitiaSocket(addressType, protocol);

		this._activeSockets.Add(socket);

		// The connection starts at once and asynchronously; onConnect later runs from
		// AlvitiaSocket.OnConnect whether the connect succeeds or fails.
		socket.Connect(host, onConnect);

		handle = new AlvitiaSocketHandleImpl(this._activeSockets, socket.SocketID);

		return true;
	}

	public void ReleaseSocket(ref AlvitiaSocketHandle handle)
	{
		AlvitiaSocketHandleImpl impl = handle as AlvitiaSocketHandleImpl;

		if (impl != null)
		{
			// As with web sockets, the socket is removed from the list but not closed here.
			this._activeSockets.RemoveAll(x =>
			{
				return (x.SocketID == impl.SocketID);
			});

			impl.Release();
		}

		handle = null;
	}

	public void GetSocketStats(List<AlvitiaSocketStat> stats)
	{
		stats.Clear();

		int count = this._activeSockets.Count;
		
		for (int i = 0; i < count; i++)
		{
			AlvitiaSocket ws = this._activeSockets[i];

			AlvitiaSocketStat stat = new AlvitiaSocketStat
			{
				addressType 	= ws.AddressType,
				bytesReceived 	= ws.BytesReceived,
				bytesSent 		= ws.BytesSent,
				host 			= ws.Host,
				isConnected 	= ws.IsConnected,
				socketId 		= ws.SocketID,
				socketProtocol 	= ws.SocketProtocol,
				state 			= ws.State
			};

			stats.Add(stat);
		}
	}
}
