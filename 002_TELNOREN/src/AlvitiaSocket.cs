/*
 * Wraps a .NET Socket using the Begin/End asynchronous pattern. Connect, Receive, Send and
 * Disconnect each pass a small state object to a callback that runs on a thread-pool thread.
 * Received bytes collect in a per-receive MemoryStream and are moved into _receiveBuffer under a
 * lock, and Read drains them from the front. Byte totals are added with Interlocked because
 * callbacks and readers can run on different threads. State moves from None to Connecting, then to
 * Connected or Closed, and Disconnect takes it through Closing to Closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.IO;
using System.Threading;

using Debug = UnityEngine.Debug;

public sealed class AlvitiaSocket
{
	private class AlvitiaSocketAsyncConnectState
	{
		public Socket workSocket;
		public Action onConnect;
	}

	private class AlvitiaSocketAsyncReceiveState
	{
		private const int BUFFER_SIZE = 1024;
		public Socket workSocket = null;
		/// <summary>
		/// This scratch buffer is 1024 bytes, the same as the socket buffer sizes set in the
		/// constructor, and OnReceive treats a read that fills it as possibly incomplete.
		/// </summary>
		public byte[] 			buffer 		= new byte[BUFFER_SIZE];
		public MemoryStream 	mb 			= new MemoryStream();
		public long 			bytesReceived;
		public Action<Stream> 	onReceive;
	}

	private class AlvitiaSocketAsyncSendState
	{
		public Socket 	workSocket 	= null;
		public byte[] 	buffer 		= null;
		public int 		length 		= 0;
		public int 		offset 		= 0;
		public int 		sentBytes 	= 0;
	}

	private class AlvitiaSocketAsyncDisconnectState
	{
		public Socket workSocket;
		public Action onDisconnect;
	}

	public static readonly long InvalidSocketID = -1;

	/// <summary>
	/// Seed for socket IDs: each constructor increments it and takes the new value, so IDs within a
	/// run start just above the tick count read when the type loads.
	/// </summary>
	private static long UniqueSocketIDs = System.Environment.TickCount;

	private AlvitiaHost 					_host;

	private long 							_socketId;

	private Socket 							_localSocket;

	private MemoryStream 					_receiveBuffer;

	private MemoryStream 					_sendBuffer;

	private long 							_bytesSent;

	private long 							_bytesReceived;

	private AlvitiaSocketState 				_state;

	private AlvitiaSocketProtocolType 		_protocol;

	private AlvitiaSocketAddressType 		_addressType;

	/// <summary>
	/// Send state objects are reused: Send pops one when available and OnSend pushes it back after
	/// a complete send.
	/// </summary>
	private Stack<AlvitiaSocketAsyncSendState> _sendStatePool;

	public bool IsConnected
	{
		get { return this._localSocket.Connected; }
	}
	
	public AlvitiaSocketState State
	{
		get { return this._state; }
	}

	public AlvitiaHost Host
	{
		get { return this._host; }
	}

	public int Port
	{
		get { return this._host.port; }
	}

	public long SocketID
	{
		get { return this._socketId; }
	}

	public long BytesSent
	{
		get { return this._bytesSent; }
	}

	public long BytesReceived
	{
		get { return this._bytesReceived; }
	}

	public AlvitiaSocketProtocolType SocketProtocol
	{
		get { return this._protocol; }
	}

	public bool HasData
	{
		// Writes append at Position and Read lowers Position by the number of bytes it consumes,
		// so a non-zero Position means unread bytes are waiting.
		get { return this._receiveBuffer.Position != 0; }
	}

	public AlvitiaSocketProtocolType Protocol
	{
		get { return this._protocol; }
	}

	public AlvitiaSocketAddressType AddressType
	{
		get { return this._addressType; }
	}

	public AlvitiaSocket(AlvitiaSocketAddressType addressType, AlvitiaSocketProtocolType protocolType)
	{
		this._addressType = addressType;
		this._protocol = protocolType;
		this._socketId = (UniqueSocketIDs += 1);

		SocketType st = unchecked((SocketType)(-1));
		ProtocolType pt = unchecked((ProtocolType)(-1));
		// Any address type other than IPv4 selects IPv6.
		AddressFamily af = (addressType == AlvitiaSocketAddressType.IPv4) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;

		switch (protocolType)
		{
			case AlvitiaSocketProtocolType.TCP:
			{
				st = SocketType.Stream;
				pt = ProtocolType.Tcp;
				break;
			}

			case AlvitiaSocketProtocolType.UDP:
			{
				st = SocketType.Dgram;
				pt = ProtocolType.Udp;
				break;
			}
		}

		this._localSocket = new Socket(af, st, pt);
		this._receiveBuffer = new MemoryStream();
		this._sendBuffer = new MemoryStream();
		this._state = AlvitiaSocketState.None;
		this._bytesSent = 0;
		this._bytesReceived = 0;

		this._localSocket.ReceiveBufferSize = 1024;
		this._localSocket.SendBufferSize = 1024;

		this._sendStatePool = new Stack<AlvitiaSocketAsyncSendState>();
	}

	public void Connect(AlvitiaHost host, Action onConnect)
	{
		this._host = host;
		this._state = AlvitiaSocketState.Connecting;

		AlvitiaSocketAsyncConnectState state = new AlvitiaSocketAsyncConnectState();

		state.workSocket = this._localSocket;

		state.onConnect = onConnect;

		// Connection is async; OnConnect sets State to Connected or, on failure, Closed.
		this._localSocket.BeginConnect(this._host.GetBaseURI(), host.port, new AsyncCallback(this.OnConnect), state);
	}

	public void Receive(Action<Stream> onReceive)
	{
		SocketError se = SocketError.Success;

		// A new state is created for each call, and its buffer and MemoryStream are reused through
		// the whole chain of OnReceive callbacks, because OnReceive starts the next receive
		// itself.
		AlvitiaSocketAsyncReceiveState state = new AlvitiaSocketAsyncReceiveState();
		state.workSocket = this._localSocket;
		state.onReceive = onReceive;
		
		try
		{
			this._localSocket.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, out se, new AsyncCallback(this.OnReceive), state);
		}
		catch (Exception)
		{
		}
	}

	public void Send(byte[] data, int offset, int length)
	{
		AlvitiaSocketAsyncSendState state;

		// When the pool is empty a new state is allocated; otherwise a pooled one is reused and
		// all its fields are overwritten below.
		if (this._sendStatePool.Count == 0)
		{
			state = new AlvitiaSocketAsyncSendState();
		}
		else
		{
			lock (this._sendStatePool)
			{
				state = this._sendStatePool.Pop();
			}
		}

		state.workSocket = this._localSocket;

		// The state holds the caller's array rather than a copy, so the data must not change until
		// OnSend has sent the whole length.
		state.buffer = data;

		state.offset = offset;

		state.length = length;

		state.sentBytes = 0;

		SocketError se = SocketError.Success;

		try
		{
			this._localSocket.BeginSend(state.buffer, state.offset, state.length, SocketFlags.None, out se, new AsyncCallback(this.OnSend), state);
		}
		catch (Exception)
		{
		}
	}

	public void Disconnect(Action onDisconnect)
	{
		this._state = AlvitiaSocketState.Closing;

		AlvitiaSocketAsyncDisconnectState state = new AlvitiaSocketAsyncDisconnectState();

		state.workSocket = this._localSocket;

		state.onDisconnect = onDisconnect;

		try
		{
			// Shutdown comes before BeginDisconnect(true) so the socket can be reused. If either
			// call throws, State becomes Closed and onDisconnect runs at once on the caller's
			// thread.
			this._localSocket.Shutdown(SocketShutdown.Both);

			this._localSocket.BeginDisconnect(true, new AsyncCallback(this.OnDisconnect), state);
		}
		catch (Exception)
		{
			this._state = AlvitiaSocketState.Closed;

			if (onDisconnect != null)
			{
				onDisconnect();
			}
			
		}
	}

	public void Close()
	{
		this._state = AlvitiaSocketState.Closed;

		try
		{
			// Shutdown throws on a socket that never connected; that is ignored, and Close in
			// finally runs either way.
			this._localSocket.Shutdown(SocketShutdown.Both);
		}
		catch (Exception)
		{

		}
		finally
		{
			this._localSocket.Close();
		}
	}

	public int Read(byte[] buffer, int offset, int length)
	{
		int read = 0;

		// Example: with Length 10 and Position 10, a Read of 4 copies bytes 0 to 3 out, shifts
		// bytes 4 to 9 down to 0 to 5, then sets Position and Length to 6.
		lock (this._receiveBuffer)
		{
			var current = this._receiveBuffer.Position;

			this._receiveBuffer.Position = 0;

			read = this._receiveBuffer.Read(buffer, offset, length);

			var rbuf = this._receiveBuffer.GetBuffer();

			Buffer.BlockCopy(rbuf, read, rbuf, 0, (int)(this._receiveBuffer.Length - read));

			this._receiveBuffer.Position = current - read;

			this._receiveBuffer.SetLength(this._receiveBuffer.Length - read);
		}

		return read;
	}

	public void Write(byte[] buffer, int offset, int length)
	{
		lock (this._sendBuffer)
		{
			// Only appends under the same lock object that callers of the send buffer use; nothing
			// is sent from here.
			this._sendBuffer.Write(buffer, offset, length);
		}
	}

	private void OnConnect(IAsyncResult ar)
	{
		AlvitiaSocketAsyncConnectState state = (AlvitiaSocketAsyncConnectState)ar.AsyncState;
		Socket workSocket = state.workSocket;

		try
		{
			workSocket.EndConnect(ar);
			this._state = AlvitiaSocketState.Connected;
		}
		catch (Exception)
		{
			this._state = AlvitiaSocketState.Closed;
		}

		// Runs even when EndConnect failed, so callers must check State or IsConnected.
		if (state.onConnect != null)
		{
			state.onConnect();
		}
	}

	private void OnReceive(IAsyncResult ar)
	{
		AlvitiaSocketAsyncReceiveState state = (AlvitiaSocketAsyncReceiveState)ar.AsyncState;
		Socket workSocket = state.workSocket;
		SocketError se = SocketError.Success;
		int cnt = 0;

		try
		{
			cnt = workSocket.EndReceive(ar, out se);
		}
		catch(Exception)
		{
		}

		// A count of 0 means the peer closed or EndReceive threw, since the catch leaves cnt at 0;
		// both cases start a Disconnect.
		if (cnt > 0)
		{
			state.bytesReceived += cnt;
			Interlocked.Add(ref this._bytesReceived, cnt);

			state.mb.Write(state.buffer, 0, cnt);

			// A read that fills the buffer may have more bytes behind it, so bytes are held until
			// a shorter read. For example, reads of 1024 then 300 move 1324 bytes into
			// _receiveBuffer together, and then mb is emptied for the next message.
			if (cnt < state.buffer.Length)
			{
				lock (this._receiveBuffer)
				{
					state.mb.WriteTo(this._receiveBuffer);
				}

				state.bytesReceived = 0;
				state.mb.Position = 0;
				state.mb.SetLength(0);
			}

			// Starting the next receive here keeps the socket receiving without further calls from
			// outside.
			workSocket.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, out se, new AsyncCallback(this.OnReceive), state);
		}
		else
		{
			this.Disconnect(null);
		}
	}

	private void OnSend(IAsyncResult ar)
	{
		AlvitiaSocketAsyncSendState state = (AlvitiaSocketAsyncSendState)ar.AsyncState;
		Socket workSocket = state.workSocket;
		SocketError se = SocketError.Success;
		int cnt = 0;

		try
		{
			cnt = workSocket.EndSend(ar, out se);
		}
		catch (Exception)
		{
			return;
		}

		// Returning here ends the send chain, and the state object does not go back to the pool.
		if (se != SocketError.Success || cnt <= 0)
		{
			return;
		}

		state.sentBytes += cnt;
		Interlocked.Add(ref this._bytesSent, cnt);

		// Partial sends resume from offset + sentBytes until the whole length is written; a failed
		// or empty send stops the sequence.
		if (state.sentBytes != state.length)
		{
			workSocket.BeginSend(state.buffer, state.offset + state.sentBytes, state.length - state.sentBytes, SocketFlags.None, out se, new AsyncCallback(this.OnSend), state);
		}
		else if (this._sendBuffer.Position > 0)
		{
			lock (this._sendBuffer)
			{
			}
		}
		else
		{
			// Fields are cleared before the state goes back to the pool, so the pool holds no
			// references to the caller's array or to the socket.
			state.workSocket 	= null;
			state.buffer 		= null;
			state.offset 		= 0;
			state.length 		= 0;
			state.sentBytes 	= 0;

			lock (this._sendStatePool)
			{
				this._sendStatePool.Push(state);
			}
		}
	}

	private void OnDisconnect(IAsyncResult ar)
	{
		AlvitiaSocketAsyncDisconnectState state = (AlvitiaSocketAsyncDisconnectState)ar.AsyncState;
		Socket workSocket = state.workSocket;

		// A failure is ignored; State and onDisconnect are updated either way.
		try
		{
			workSocket.EndDisconnect(ar);
		}
		catch (Exception)
		{
		}

		this._state = AlvitiaSocketState.Closed;

		if (state.onDisconnect != null)
		{
			state.onDisconnect();
		}
	}
}
