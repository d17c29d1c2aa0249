/*
 * Implements a client WebSocket over a raw TCP socket using the asynchronous Begin/End socket
 * pattern. Connect starts an asynchronous connect, and OnConnect queues a Connected event, starts
 * the receive loop and sends the HTTP upgrade request. OnReceive gathers bytes, checks the
 * server's handshake reply to move the state to Open, then splits the stream into frames that
 * ProcessFrame turns into text or binary events, pong replies or a disconnect. Socket callback
 * threads push events into a locked queue, which the owner polls through HasEvents and NextEvent.
 * Outgoing messages become masked frames written by SendRaw, whose OnSend callback finishes
 * partial writes and recycles send state objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public sealed class AlvitiaWebSocket {
  public static readonly long InvalidSocketID = -1;

  private const string newLine = "\r\n";
  /// <summary>
  /// Sent as the Sec-WebSocket-Version header value in the upgrade request.
  /// </summary>
  private const int webSocketVersion = 13;
  
  /// <summary>
  /// Seeded from the tick count; each constructor increments it before use, so the first socket
  /// gets the seed plus one.
  /// </summary>
  private static long UniqueSocketIDs = Environment.TickCount;
  
  private AlvitiaHost _host;
  
  /// <summary>
  /// Holds the fragments of a message whose final frame has not yet arrived. It is locked on each
  /// access because frames are handled on socket callback threads.
  /// </summary>
  private List<AlvitiaWebSocketFrame> _receiveBuffer;
  /// <summary>
  /// Send state objects returned by OnSend after a write completes, reused by SendRaw to avoid
  /// allocating one per message.
  /// </summary>
  private Stack<AlvitiaWebSocketAsyncSendState> _sendStatePool;
  
  /// <summary>
  /// Filled by socket callbacks and drained by the owner through NextEvent, so every access is made
  /// under a lock on the queue.
  /// </summary>
  private Queue<AlvitiaWebSocketEvent> _events;
  
  private Socket _localSocket;
  private NetworkStream _socketStream;
  private AlvitiaSocketAddressType _addressType;
  /// <summary>
  /// Moves from None to Connecting in Connect, Connected once the TCP connect ends, Open after a
  /// matching handshake reply, then Closing and Closed.
  /// </summary>
  private AlvitiaWebSocketState _state;
  
  private Encoding _utf8;
  
  private long _socketId;
  
  private long _bytesSent;
  private long _bytesReceived;
  
  private string _webSocketKey;
  private string _webSocketProtocol;
  private string _webSocketExtensions;
  
  /// <summary>
  /// Reports the TCP connection only; the WebSocket handshake may still be pending while this is
  /// true.
  /// </summary>
  public bool IsConnected {
    get {
      return _localSocket.Connected;
    }
  }
  
  public long BytesSent {
    get {
      return _bytesSent;
    }
  }
  
  public long BytesReceived {
    get {
      return _bytesReceived;
    }
  }
  
  public AlvitiaHost Host {
    get {
      return _host;
    }
  }
    
  /// <summary>
  /// Returns a number unique to this socket within the running game.
  /// </summary>
  public long SocketID {
    get {
      return _socketId;
    }
  }
  
  public string WebSocketKey {
    get {
      return _webSocketKey;
    }
  }

  public AlvitiaWebSocketState State {
    get {
      return _state;
    }
  }
  
  /// <summary>
  /// This class only builds stream sockets over TCP, so the value is fixed.
  /// </summary>
  public AlvitiaSocketProtocolType SocketProtocol {
    get {
      return AlvitiaSocketProtocolType.TCP;
    }
  }
  
  public AlvitiaSocketAddressType AddressType {
    get {
      return _addressType;
    }
  }
  
  public bool HasEvents {
    get {
      return _events.Count != 0;
    }
  }
  
  /// <summary>
  /// Events are kept in a queue, so they come out oldest first. Check HasEvents first, because
  /// taking from an empty queue throws.
  /// </summary>
  public AlvitiaWebSocketEvent NextEvent {
    get {
      AlvitiaWebSocketEvent evt = null;
      
      lock (_events)
        evt = _events.Dequeue();
      
      return evt;
    }
  }
  
  /// <summary>
  /// Creates the socket and the handshake key but does not connect; Connect must be called next.
  /// </summary>
  public AlvitiaWebSocket(AlvitiaSocketAddressType addressType) {
    _addressType = addressType;
    _socketId = ++UniqueSocketIDs;
    
    SocketType socketType = SocketType.Stream;
    ProtocolType protocolType = ProtocolType.Tcp;
    // Any address type other than IPv4 produces an IPv6 socket.
    AddressFamily addressFamily = (addressType == AlvitiaSocketAddressType.IPv4) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
    
    _state = AlvitiaWebSocketState.None;
    
    _bytesSent = 0;
    _bytesReceived = 0;
    
    _localSocket = new Socket(addressFamily, socketType, protocolType);
    _localSocket.ReceiveBufferSize = 1024;
    _localSocket.SendBufferSize = 1024;
    
    // Byte order marks are not supported by other implimentations that this API
    // will be communicating with. So we'll use no byte order marks to properly
    // function with the rest of the internet.
    _utf8 = new UTF8Encoding(false);
    
    _sendStatePool = new Stack<AlvitiaWebSocketAsyncSendState>();
    _receiveBuffer = new List<AlvitiaWebSocketFrame>();
    _events = new Queue<AlvitiaWebSocketEvent>();
    
    // Sixteen random bytes encode as a 24-character base64 key, which is sent in the handshake and
    // later checked against the server's accept value.
    RandomNumberGenerator random = RandomNumberGenerator.Create();
    byte[] bufferKey = new byte[16];
    random.GetBytes(bufferKey);
    _webSocketKey = Convert.ToBase64String(bufferKey);
    _webSocketProtocol = null;
    _webSocketExtensions = null;
  }

  /// <summary>
  /// Returns at once; the connection result arrives on a socket thread in OnConnect.
  /// </summary>
  public void Connect(AlvitiaHost host) {
    _host = host;

    _state = AlvitiaWebSocketState.Connecting;

    try {
      _localSocket.BeginConnect(_host.url, _host.port, new AsyncCallback(OnConnect), _localSocket);
    } catch(Exception ex) {}
  }
  
  /// <summary>
  /// Writes into the existing host object rather than creating one, setting a plain "ws" protocol
  /// and no path.
  /// </summary>
  public void Connect(string host, int port) {
    _host.protocol = "ws";
    _host.url = host;
    _host.port = port;
    _host.path = null;

    _state = AlvitiaWebSocketState.Connecting;

    try {
      _localSocket.BeginConnect(_host.url, _host.port, new AsyncCallback(OnConnect), _localSocket);
    } catch(Exception ex) {}
  }
  
  /// <summary>
  /// Reuses the host from the last Connect call.
  /// </summary>
  private void Reconnect() {
    _state = AlvitiaWebSocketState.Connecting;

    try {
      _localSocket.BeginConnect(_host.url, _host.port, new AsyncCallback(OnConnect), _localSocket);
    } catch(Exception ex) {}
  }
  
  /// <summary>
  /// Each call starts a separate receive loop with its own state; OnReceive keeps that loop going
  /// by reissuing reads with the same state object.
  /// </summary>
  public void Receive() {
    SocketError errCode = SocketError.Success;
    
    AlvitiaWebSocketAsyncReceiveState receiveState = new AlvitiaWebSocketAsyncReceiveState();
    receiveState.workSocket = _localSocket;

    try {
      _localSocket.BeginReceive(receiveState.buffer, 0, receiveState.buffer.Length,
        SocketFlags.None, out errCode, new AsyncCallback(OnReceive), receiveState);
    } catch(Exception ex) {}
  }
  
  /// <summary>
  /// Client frames are sent as a single final, masked frame.
  /// </summary>
  public void Send(string str) {
    AlvitiaWebSocketFrame frame = AlvitiaWebSocketFrame.CreateText(true, true, str, _utf8);
    Send(frame);
  }
  
  public void Send(byte[] data, int offset, int length) {
    AlvitiaWebSocketFrame frame = AlvitiaWebSocketFrame.CreateBinary(true, true, data, offset, length);
    Send(frame);
  }
  
  /// <summary>
  /// Serializes the whole frame, header and masked payload, into one array for a single write.
  /// </summary>
  private void Send(AlvitiaWebSocketFrame frame) {
    byte[] bytes = frame.GetBytes();
    SendRaw(bytes, 0, bytes.Length);
  }

  /// <summary>
  /// Takes a pooled state if one exists, otherwise allocates one; OnSend returns it to the pool
  /// when every byte has been written.
  /// </summary>
  private void SendRaw(byte[] data, int offset, int length) {
    AlvitiaWebSocketAsyncSendState sendState = null;
    
    if (_sendStatePool.Count == 0) {
      sendState = new AlvitiaWebSocketAsyncSendState();
    } else {
      lock (_sendStatePool)
        sendState = _sendStatePool.Pop();
    }
    
    sendState.workSocket = _localSocket;
    sendState.buffer = data;
    sendState.offset = offset;
    sendState.length = length;
    sendState.sentBytes = 0;
    
    SocketError errCode = SocketError.Success;
    
    try {
      _localSocket.BeginSend(sendState.buffer, sendState.offset, sendState.length,
        SocketFlags.None, out errCode, new AsyncCallback(OnSend), sendState);
    } catch(Exception ex) {}
  }
  
  /// <summary>
  /// Shutdown stops both directions before the asynchronous disconnect; passing true lets the same
  /// socket be used again by Reconnect.
  /// </summary>
  public void Disconnect() {
    _state = AlvitiaWebSocketState.Closing;
    
    if (_localSocket.Connected) {
      try {
        _localSocket.Shutdown(SocketShutdown.Both);
      } catch(Exception ex) {}
      
      try {
        _localSocket.BeginDisconnect(true, new AsyncCallback(OnDisconnect), _localSocket);
      } catch(Exception ex) {}
    } else {
      _state = AlvitiaWebSocketState.Closed;
    }
  }
  
  /// <summary>
  /// Only sends the close frame and marks the state as Closing; the socket is not shut down here.
  /// </summary>
  public void Close(AlvitiaWebSocketCloseStatus code = AlvitiaWebSocketCloseStatus.NoStatus, string reason = null) {
    _state = AlvitiaWebSocketState.Closing;
    
    AlvitiaWebSocketFrame frame = AlvitiaWebSocketFrame.CreateClose(code, reason, _utf8);
    Send(frame);
  }
  
  /// <summary>
  /// Runs on a socket thread when the asynchronous connect finishes; a failed EndConnect queues a
  /// Closed event instead of a Connected one.
  /// </summary>
  private void OnConnect(IAsyncResult ar) {
    Socket socket = (Socket) ar.AsyncState;

    try {
      socket.EndConnect(ar);
    } catch(Exception ex) {
      _state = AlvitiaWebSocketState.Closed;
      SendClosedEvent();
      return;
    }

    // The state is set to Connected only once EndConnect has succeeded.
    _state = AlvitiaWebSocketState.Connected;
    
    SendConnectedEvent();
    
    // The read is posted before the upgrade request goes out, so the server's reply is already
    // awaited when it arrives.
    Receive();
    SendWebSocketHandshake();
  }
  
  /// <summary>
  /// Each completed read appends its bytes to the state's memory stream, and parsing runs only when
  /// a read comes back shorter than the buffer.
  /// </summary>
  private void OnReceive(IAsyncResult ar) {
    AlvitiaWebSocketAsyncReceiveState state = (AlvitiaWebSocketAsyncReceiveState) ar.AsyncState;
    Socket socket = state.workSocket;
    
    int bytesRead = 0;
    
    SocketError errCode = SocketError.Success;
    
    try {
      bytesRead = socket.EndReceive(ar, out errCode);
    } catch(Exception ex) {}
    
    if (bytesRead > 0) {
      state.bytesReceived += bytesRead;
      // Interlocked keeps the total correct when this counter is read or updated from other
      // threads.
      Interlocked.Add(ref _bytesReceived, bytesRead);
      
      state.mb.Write(state.buffer, 0, bytesRead);
      
      // A read shorter than the buffer is taken as the end of a message, and the complete frames
      // gathered so far are parsed. A message that is an exact multiple of 1024 bytes keeps
      // collecting until a later short read.
      if (bytesRead < state.buffer.Length) {
        try {
          // GetBuffer returns the stream's backing array, which may be longer than the data; only
          // the range from start to end is read.
          byte[] received = state.mb.GetBuffer();
          // Because leftover bytes are moved to offset 0 and counted in bytesReceived, start is
          // normally 0 and end is the number of unparsed bytes.
          int start = (int) (state.mb.Position - state.bytesReceived);
          int end = (int) state.mb.Position;
          switch(_state)
          {
          case AlvitiaWebSocketState.Connected:
            // If the blank line ending the headers is missing, FindHeaderEnd returns end and the
            // whole read is treated as the handshake reply.
            int headerEnd = FindHeaderEnd(received, start, end);
            ReceiveWebSocketHandshake(received, start, headerEnd - start);
            start = headerEnd;
            // Frames that arrive in the same read as the handshake reply are parsed at once by
            // falling through to the Open case.
            if (_state == AlvitiaWebSocketState.Open) {
              goto case AlvitiaWebSocketState.Open;
            }
            break;
          case AlvitiaWebSocketState.Open:
            long frameSize = GetFrameSize(received, start, end - start);
            // The loop stops when fewer than a full header is present (size -1) or the declared
            // frame is longer than what remains. For example, with 250 bytes left and a frame of
            // 304, the loop ends and those 250 bytes wait for the next read.
            while (frameSize >= 0 && frameSize <= end - start) {
              AlvitiaWebSocketFrame frame = AlvitiaWebSocketFrame.CreateFromResponseData(received, start, (int) frameSize);
              // A frame that cannot be built is dropped, but its bytes are still skipped by
              // advancing start.
              if (frame != null) {
                ProcessFrame(frame, state);
              }
              start += (int) frameSize;
              frameSize = GetFrameSize(received, start, end - start);
            }            
            break;
          default:
            // In any other state the bytes are discarded.
            start = end;
            break;
          }
          
          // After parsing, bytes of an incomplete frame are moved to offset 0 so the next read adds to them.
          int remaining = end - start;
          // Array.Copy handles the overlapping source and destination in the same array correctly.
          Array.Copy(received, start, received, 0, remaining);
          state.bytesReceived = remaining;
          
          // Truncating to the leftover length and placing the position after it makes the next
          // Write append new bytes behind the partial frame.
          state.mb.Position = 0;
          state.mb.SetLength(remaining);
          state.mb.Position = remaining;
        } catch(Exception ex) {}
      }
      
      // The same state is reused, so the carried-over bytes and counters survive into the next
      // read.
      socket.BeginReceive(state.buffer, 0, state.buffer.Length,
        SocketFlags.None, out errCode, new AsyncCallback(OnReceive), state);
    } else {
      // A zero-byte read means the peer closed the connection; it is also the result when
      // EndReceive throws, since bytesRead stays 0.
      Disconnect();
    }
  }

  /// <summary>
  /// Any opcode not listed, which covers the reserved values, makes the client send a close frame
  /// with an unsupported-data status.
  /// </summary>
  private void ProcessFrame(AlvitiaWebSocketFrame frame, AlvitiaWebSocketAsyncReceiveState state) {
    switch (frame.opCode) {
    case AlvitiaWebSocketFrameOpCode.Continuation:
      ProcessContinuationFrame(frame);
      break;
    case AlvitiaWebSocketFrameOpCode.Text:
      ProcessTextFrame(frame);
      break;
    case AlvitiaWebSocketFrameOpCode.Binary:
      ProcessBinaryFrame(frame);
      break;
    case AlvitiaWebSocketFrameOpCode.ConnectionClose:
      ProcessConnectionCloseFrame(frame);
      break;
    case AlvitiaWebSocketFrameOpCode.Ping:
      ProcessPingFrame(frame);
      break;
    case AlvitiaWebSocketFrameOpCode.Pong:
      ProcessPongFrame(frame);
      break;
    default:
      Close(AlvitiaWebSocketCloseStatus.UnsupportedData);
      break;
    }
  }
  
  /// <summary>
  /// A final continuation frame completes the message: all buffered fragments are joined in arrival
  /// order and the result is raised as one event.
  /// </summary>
  private void ProcessContinuationFrame(AlvitiaWebSocketFrame frame) {
    if (frame.fin) {
      using (MemoryStream ms = new MemoryStream()) {
        AlvitiaWebSocketFrameOpCode originalOpCode;
        lock (_receiveBuffer) {
          _receiveBuffer.Add(frame);
          // The message type comes from the first buffered fragment, which is the text or binary
          // frame that began the message.
          originalOpCode = _receiveBuffer[0].opCode;
          for (int i = 0, imax = _receiveBuffer.Count; i < imax; i++) {
            AlvitiaWebSocketFrame bufferedFrame = _receiveBuffer[i];
            ms.Write(bufferedFrame.data, 0, bufferedFrame.length);
          }
          _receiveBuffer.Clear();
        }
        // If the first fragment was neither text nor binary, the joined data raises no event.
        switch (originalOpCode) {
        case AlvitiaWebSocketFrameOpCode.Text:
          SendTextEvent(ms.GetBuffer(), 0, (int) ms.Length);
          break;
        case AlvitiaWebSocketFrameOpCode.Binary:
          SendBinaryEvent(ms.GetBuffer(), 0, (int) ms.Length);
          break;
        }
      }
    } else {
      lock (_receiveBuffer)
        _receiveBuffer.Add(frame);
    }
  }
  
  /// <summary>
  /// A non-final text frame starts a fragmented message and is buffered until its final
  /// continuation arrives.
  /// </summary>
  private void ProcessTextFrame(AlvitiaWebSocketFrame frame) {
    if (frame.fin) {
      SendTextEvent(frame.data, 0, frame.length);
    } else {
      lock (_receiveBuffer)
        _receiveBuffer.Add(frame);
    }
  }
  
  private void ProcessBinaryFrame(AlvitiaWebSocketFrame frame) {
     if (frame.fin) {
      SendBinaryEvent(frame.data, 0, frame.length);
     } else {
      lock (_receiveBuffer)
        _receiveBuffer.Add(frame);
     }
  }
  
  private void ProcessConnectionCloseFrame(AlvitiaWebSocketFrame frame) {
    Disconnect();
  }
  
  /// <summary>
  /// The pong echoes the ping payload and is masked like every other frame this client sends.
  /// </summary>
  private void ProcessPingFrame(AlvitiaWebSocketFrame frame) {
    AlvitiaWebSocketFrame newFrame = AlvitiaWebSocketFrame.CreatePong(true, true, frame.data, 0, frame.length);
    Send(newFrame);
  }
  
  private void ProcessPongFrame(AlvitiaWebSocketFrame frame) {
    // A pong needs no reply.
  }
  
  private void SendConnectedEvent() {
    AlvitiaWebSocketEvent evt = new AlvitiaWebSocketEvent(_socketId, AlvitiaWebSocketEventType.Connected);

    lock (_events)
      _events.Enqueue(evt);
  }
  
  private void SendOpenEvent() {
    AlvitiaWebSocketEvent evt = new AlvitiaWebSocketEvent(_socketId, AlvitiaWebSocketEventType.Open);

    lock (_events)
      _events.Enqueue(evt);
  }
  
  private void SendClosedEvent() {
    AlvitiaWebSocketEvent evt = new AlvitiaWebSocketEvent(_socketId, AlvitiaWebSocketEventType.Closed);

    lock (_events)
      _events.Enqueue(evt);
  }
  
  /// <summary>
  /// Decodes with the BOM-free UTF-8 encoding set up in the constructor.
  /// </summary>
  private void SendTextEvent(byte[] data, int offset, int length) {
    string str = _utf8.GetString(data, offset, length);

    AlvitiaWebSocketEvent evt = new AlvitiaWebSocketEvent(_socketId, AlvitiaWebSocketEventType.Text, str);

    lock (_events)
      _events.Enqueue(evt);
  }
  
  private void SendBinaryEvent(byte[] data, int offset, int length) {
    byte[] temp = data;
    
    // A copy is made only when the slice is not the whole array; a whole frame payload is passed
    // on without copying.
    if (offset != 0 || length != data.Length) {
      temp = new byte[length];
      Buffer.BlockCopy(data, offset, temp, 0, length);
    }
    
    AlvitiaWebSocketEvent evt = new AlvitiaWebSocketEvent(_socketId, AlvitiaWebSocketEventType.Binary, temp);

    lock (_events)
      _events.Enqueue(evt);
  }
  
  /// <summary>
  /// Sends the requests data to the server after connecting.
  ///   The data requests the following from the servers:
  ///     Communication done through HTTP 1.1
  ///     Protocol is to upgrade to webscokets
  ///     Websocket key is for verification purposes
  ///     Websocket version
  ///     Sub-protocol
  ///     Extensions requested
  /// </summary>
  private void SendWebSocketHandshake() {
    // Builds the HTTP/1.1 upgrade request; each header ends in CRLF and an empty CRLF line ends
    // the request. Protocol and extension headers are added only when those fields hold a value.
    StringBuilder sb = new StringBuilder();
    
    sb.Append("GET ").Append(_host.GetPath()).Append(" HTTP/1.1").Append(newLine);
    sb.Append("Host: ").Append(_host.GetBaseURL()).Append(newLine);
    sb.Append("Pragma: no-cache").Append(newLine);
    sb.Append("Cache-Control: no-cache").Append(newLine);
    sb.Append("Upgrade: websocket").Append(newLine);
    sb.Append("Connection: Upgrade").Append(newLine);
    sb.Append("Origin: *").Append(newLine);
    sb.Append("Sec-WebSocket-Key: ").Append(_webSocketKey).Append(newLine);
    sb.Append("Sec-WebSocket-Version: ").Append(webSocketVersion).Append(newLine);
    if (!string.IsNullOrEmpty(_webSocketProtocol)) {
      sb.Append("Sec-WebSocket-Protocol: ").Append(_webSocketProtocol).Append(newLine);
    }
    if (!string.IsNullOrEmpty(_webSocketExtensions)) {
      sb.Append("Sec-WebSocket-Extensions: ").Append(_webSocketExtensions).Append(newLine);
    }
    sb.Append(newLine);
    
    string request = sb.ToString();
    
    // The request is sent raw, not wrapped in a frame, because the WebSocket framing starts only
    // after the upgrade.
    byte[] bytes = _utf8.GetBytes(request);
    
    SendRaw(bytes, 0, bytes.Length);
  }
  
  private void SendWebSocketCloseHandshake() {
  }
  
  /// <summary>
  /// Returns the index just past the first CRLF CRLF sequence, or end if none is found. The bound i
  /// + 3 &lt; end keeps all four reads in range.
  /// </summary>
  private static int FindHeaderEnd(byte[] data, int offset, int end) {
    for (int i = offset; i + 3 < end; i++) {
      if (data[i] == '\r' && data[i+1] == '\n' && data[i+2] == '\r' && data[i+3] == '\n') {
        return i + 4;
      }
    }
    return end;
  }
  
  /// <summary>
  /// Returns the full frame size, header plus payload, or -1 when the header itself is not yet
  /// complete. Example: a second byte of 0x7E gives code 126, two length bytes and a 4-byte header;
  /// length bytes 0x01 0x2C give a payload of 300, so the result is 304.
  /// </summary>
  private static long GetFrameSize(byte[] data, int offset, int length) {
    if (length < 2) {
      return -1;
    }
    int code = data[offset + 1] & 0x7F;
    int extBytes = code == 126 ? 2 : (code == 127 ? 8 : 0);
    // The mask bit in the second byte adds a 4-byte masking key to the header.
    int headerSize = 2 + extBytes + ((data[offset + 1] & 0x80) == 0x80 ? 4 : 0);
    if (length < headerSize) {
      return -1;
    }
    long payloadSize = extBytes == 0 ? code : 0;
    for (int i = 0; i < extBytes; i++) {
      payloadSize = (payloadSize << 8) | data[offset + 2 + i];
    }
    return headerSize + payloadSize;
  }
  
  /// <summary>
  /// Joins the client key with a fixed GUID string, hashes the result with SHA-1 and base64-encodes
  /// it, giving the value the server must return as Sec-WebSocket-Accept.
  /// </summary>
  private static string ComputeWebSocketKey(string webSocketKey, Encoding utf8) {
    byte[] keyBytes = utf8.GetBytes(webSocketKey+"258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
    
    byte[] hashBytes = SHA1.Create().ComputeHash(keyBytes, 0, keyBytes.Length);
    
    return Convert.ToBase64String(hashBytes, 0, hashBytes.Length);  
  }
  
  /// <summary>
  /// Scans the reply headers for Sec-WebSocket-Accept; the state becomes Open only if that value
  /// equals the one computed from the client key, and otherwise the connection is dropped.
  /// </summary>
  private void ReceiveWebSocketHandshake(byte[] data, int offset, int length) {
    string request = _utf8.GetString(data, offset, length);

    string[] lines = request.Split(new string[] { newLine }, StringSplitOptions.RemoveEmptyEntries);
    
    string serverWebSocket = null;

    for (int i = 0, imax = lines.Length; i < imax; i++) {
      string line = lines[i];
      
      if (line.StartsWith("Sec-WebSocket-Accept:")) {
        // Everything after the first colon is taken and trimmed, so the space after the header
        // name is removed.
        int sepIndex = line.IndexOf(':') + 1;
        if (sepIndex > 0) {
          serverWebSocket = line.Substring(sepIndex).Trim();
          break;
        }
      }
    }
    
    string webSocketAccept = ComputeWebSocketKey(_webSocketKey, _utf8);

    if (string.IsNullOrEmpty(serverWebSocket)) {
      Disconnect();
    } else if (webSocketAccept != serverWebSocket) {
      Disconnect();
    } else {
      // From here on WebSocketKey returns the server's accept value instead of the client key.
      _webSocketKey = serverWebSocket;
      _state = AlvitiaWebSocketState.Open;
      SendOpenEvent();
    }
  }
  
  /// <summary>
  /// Runs on a socket thread after each write. A failed or zero-byte write ends the send here, and
  /// that state object is not returned to the pool.
  /// </summary>
  private void OnSend(IAsyncResult ar) {
    AlvitiaWebSocketAsyncSendState state = (AlvitiaWebSocketAsyncSendState) ar.AsyncState;
    Socket socket = state.workSocket;
    
    int sentBytes = 0;
    
    SocketError errCode = SocketError.Success;
    
    try {
      sentBytes = socket.EndSend(ar, out errCode);
    } catch(Exception ex) { return; }
    
    if (errCode != SocketError.Success || sentBytes <= 0) {
      return;
    }
    
    state.sentBytes += sentBytes;
    Interlocked.Add(ref _bytesSent, sentBytes);
    
    // A partial write is resubmitted from the first unsent byte. For example, after 600 of 1000
    // bytes the next send starts at offset + 600 with 400 bytes.
    if (state.sentBytes != state.length) {
      socket.BeginSend(state.buffer, state.offset+state.sentBytes, state.length-state.sentBytes,
        SocketFlags.None, out errCode, new AsyncCallback(OnSend), state);
    } else {
      // References are cleared before pooling so a pooled state does not keep the socket or the
      // last buffer alive.
      state.workSocket = null;
      state.buffer = null;
      state.offset = 0;
      state.length = 0;
      state.sentBytes = 0;
      
      lock (_sendStatePool)
        _sendStatePool.Push(state);
    }
  }
  
  /// <summary>
  /// The Closed event is queued even if EndDisconnect throws.
  /// </summary>
  private void OnDisconnect(IAsyncResult ar) {
    Socket socket = (Socket) ar.AsyncState;

    try {
      socket.EndDisconnect(ar);
    } catch(Exception ex) {}
    
    _state = AlvitiaWebSocketState.Closed;
    
    SendClosedEvent();
  }
  
  /// <summary>
  /// Four-bit opcode from the low nibble of a frame's first byte; values 3 to 7 and 11 to 15 are
  /// reserved.
  /// </summary>
  private enum AlvitiaWebSocketFrameOpCode : byte {
    Continuation = 0,
    Text = 1,
    Binary = 2,
    ReservedNonControl0 = 3,
    ReservedNonControl1 = 4,
    ReservedNonControl2 = 5,
    ReservedNonControl3 = 6,
    ReservedNonControl4 = 7,
    ConnectionClose = 8,
    Ping = 9,
    Pong = 10,
    ReservedControl0 = 11,
    ReservedControl1 = 12,
    ReservedControl2 = 13,
    ReservedControl3 = 14,
    ReservedControl4 = 15
  }
  
  /// <summary>
  /// Holds one WebSocket frame. payloadLength keeps the raw 7-bit length field; when it is 126 or
  /// 127, extPayloadLength holds the real payload size.
  /// </summary>
  private class AlvitiaWebSocketFrame
  {
    /// <summary>
    /// The largest payload size that fits directly in the 7-bit length field.
    /// </summary>
    private const int MinPayloadLength = 125;
    private const int ShortPayloadLength = 126;
    private const int LongPayloadLength = 127;

    public bool fin;
    public bool rsv1;
    public bool rsv2;
    public bool rsv3;
    public AlvitiaWebSocketFrameOpCode opCode = AlvitiaWebSocketFrameOpCode.ConnectionClose;
    public bool mask;
    public int payloadLength;
    public long extPayloadLength;
    public byte[] maskKey;
    public byte[] data;
    
    /// <summary>
    /// The real payload byte count, taken from the extended field when the 7-bit field holds a
    /// marker value of 126 or 127.
    /// </summary>
    public int length {
      get {
        return payloadLength > MinPayloadLength ? (int) extPayloadLength : payloadLength;
      }
    }
    
    private AlvitiaWebSocketFrame() {}
    
    public byte[] GetBytes() {
      using (MemoryStream ms = new MemoryStream()) {
        WriteToStream(ms);
        return ms.ToArray();
      }
    }
    
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append("Fin:  ").Append(fin).AppendLine()
        .Append("Rsv1: ").Append(rsv1).AppendLine()
        .Append("Rsv2: ").Append(rsv2).AppendLine()
        .Append("Rsv3: ").Append(rsv3).AppendLine()
        .Append("Op:   ").Append(opCode.ToString()).AppendLine()
        .Append("Mask: ").Append(mask).AppendLine()
        .Append("Len:  ").Append(payloadLength).AppendLine()
        .Append("ELen: ").Append(extPayloadLength).AppendLine()
        .Append("Key:  ").Append(maskKey==null ? 0 : BitConverter.ToInt32(maskKey, 0)).AppendLine()
        .Append("Data: ").Append(data==null ? string.Empty : opCode==AlvitiaWebSocketFrameOpCode.Text ? Encoding.UTF8.GetString(data) : Convert.ToBase64String(data)).AppendLine();
      return sb.ToString();
    }
    
    /// <summary>
    /// Packs the first two header bytes into 16 bits: fin, three reserved bits, the 4-bit opcode,
    /// the mask bit and the 7-bit length. Example: a final masked text frame of 5 bytes writes 0x81
    /// 0x85.
    /// </summary>
    public void WriteToStream(Stream stream) {
      int dataHeader = 0;
      dataHeader = (dataHeader << 1) | (fin ? 1 : 0);
      dataHeader = (dataHeader << 1) | (rsv1 ? 1 : 0);
      dataHeader = (dataHeader << 1) | (rsv2 ? 1 : 0);
      dataHeader = (dataHeader << 1) | (rsv3 ? 1 : 0);
      dataHeader = (dataHeader << 4) | (byte) opCode;
      dataHeader = (dataHeader << 1) | (mask ? 1 : 0);
      dataHeader = (dataHeader << 7) | payloadLength;
      
      bool littleEndian = BitConverter.IsLittleEndian;
      
      // BitConverter uses machine byte order, so the bytes are reversed on little-endian machines
      // to put them in network order.
      byte[] data = BitConverter.GetBytes((ushort) dataHeader);
      
      if (littleEndian) {
        Array.Reverse(data);
      }
      
      stream.Write(data, 0, 2);
      
      // Length 126 is followed by a 2-byte extended size and length 127 by an 8-byte one, each in
      // network order.
      if (payloadLength > MinPayloadLength) {
        if (payloadLength == ShortPayloadLength) {
          data = BitConverter.GetBytes((ushort) extPayloadLength);
        } else {
          data = BitConverter.GetBytes(extPayloadLength);
        }

        if (littleEndian) {
          Array.Reverse(data);
        }

        stream.Write(data, 0, data.Length);
      }
      
      if (mask) {
        stream.Write(maskKey, 0, maskKey.Length);
      }
      
      // The payload written here is already masked, since Create applies the mask when the frame
      // is built.
      int dataLength = this.length;
      
      if (dataLength > 0) {
        stream.Write(this.data, 0, dataLength);
      }
    }
    
    /// <summary>
    /// With no status the close frame has an empty payload; otherwise the payload is the 2-byte
    /// status in network order followed by the UTF-8 reason, if given.
    /// </summary>
    public static AlvitiaWebSocketFrame CreateClose(AlvitiaWebSocketCloseStatus code, string reason, Encoding utf8) {
      AlvitiaWebSocketFrame frame = null;

      if (code == AlvitiaWebSocketCloseStatus.NoStatus) {
        frame = Create(true, AlvitiaWebSocketFrameOpCode.ConnectionClose, true, null, 0, 0);
      } else {
        using (MemoryStream ms = new MemoryStream()) {
          byte[] data = BitConverter.GetBytes((ushort) code);
          if (BitConverter.IsLittleEndian) {
            Array.Reverse(data);
          }
          ms.Write(data, 0, data.Length);
          
          if (!string.IsNullOrEmpty(reason)) {
            data = utf8.GetBytes(reason);
            ms.Write(data, 0, data.Length);
          }
          
          // Create copies only the stream's used length out of its backing array, so the extra
          // capacity of GetBuffer is ignored.
          frame = Create(true, AlvitiaWebSocketFrameOpCode.ConnectionClose, true, ms.GetBuffer(), 0, (int) ms.Length);
        }
      }

      return frame;
    }
    
    public static AlvitiaWebSocketFrame CreateText(bool fin, bool mask, string str, Encoding utf8) {
      byte[] data = utf8.GetBytes(str);
      return Create(fin, AlvitiaWebSocketFrameOpCode.Text, mask, data, 0, data.Length);
    }
    
    public static AlvitiaWebSocketFrame CreateBinary(bool fin, bool mask, byte[] data, int offset, int length) {
      return Create(fin, AlvitiaWebSocketFrameOpCode.Binary, mask, data, offset, length);
    }
    
    public static AlvitiaWebSocketFrame CreatePing(bool fin, bool mask, byte[] data, int offset, int length) {
      return Create(fin, AlvitiaWebSocketFrameOpCode.Ping, mask, data, offset, length);
    }
    
    public static AlvitiaWebSocketFrame CreatePong(bool fin, bool mask, byte[] data, int offset, int length) {
      return Create(fin, AlvitiaWebSocketFrameOpCode.Pong, mask, data, offset, length);
    }

    /// <summary>
    /// Chooses the length encoding from the payload size. Example: 300 bytes sets payloadLength to
    /// 126 with 300 in the extended field, and 70000 bytes sets it to 127.
    /// </summary>
    private static AlvitiaWebSocketFrame Create(bool fin, AlvitiaWebSocketFrameOpCode opCode, bool mask, byte[] data, int offset, int length) {
      long extPayloadLength = 0;

      if (length > MinPayloadLength) {
        extPayloadLength = length;
        if (length < ushort.MaxValue) {
          length = ShortPayloadLength;
        } else {
          length = LongPayloadLength;
        }
      }
      
      AlvitiaWebSocketFrame frame = new AlvitiaWebSocketFrame();
      frame.fin = fin;
      frame.opCode = opCode;
      frame.mask = mask;
      frame.maskKey = null;
      frame.payloadLength = length;
      frame.extPayloadLength = extPayloadLength;
      frame.data = null;

      int dataLength = frame.length;

      // The payload is copied into a new array, so masking below leaves the caller's data
      // unchanged.
      if (dataLength > 0) {
        frame.data = new byte[dataLength];
        Buffer.BlockCopy(data, offset, frame.data, 0, dataLength);
      }
      
      if (mask) {
        frame.maskKey = new byte[4];
        // A fresh random 4-byte key is drawn for each masked frame.
        RandomNumberGenerator.Create().GetBytes(frame.maskKey);
        
        // Each payload byte is XORed with the key byte at its position modulo 4.
        for(int i = 0; i < dataLength; i++)
        {
          frame.data[i] = (byte) (frame.data[i] ^ frame.maskKey[i%4]);
        }
      }
      
      return frame;
    }

    /// <summary>
    /// Parses one frame starting at offset. Any set reserved bit rejects the frame with null.
    /// </summary>
    public static AlvitiaWebSocketFrame CreateFromResponseData(byte[] data, int offset, int length) {
      int index = offset;

      bool fin = (data[index] & 0x80) == 0x80;
      bool rsv1 = (data[index] & 0x40) == 0x40;
      bool rsv2 = (data[index] & 0x20) == 0x20;
      bool rsv3 = (data[index] & 0x10) == 0x10;
      
      if (rsv1 || rsv2 || rsv3) {
        return null;
      }
      
      AlvitiaWebSocketFrame frame = new AlvitiaWebSocketFrame();
      
      frame.fin = fin;
      frame.rsv1 = rsv1;
      frame.rsv2 = rsv2;
      frame.rsv3 = rsv3;
      frame.opCode = (AlvitiaWebSocketFrameOpCode) (byte) (data[index] & 0x0F);
      index++;
      frame.mask = (data[index] & 0x80) == 0x80;
      frame.payloadLength = data[index] & 0x7F;
      frame.extPayloadLength = 0;
      index++;
      
      bool littleEndian = BitConverter.IsLittleEndian;

      if (frame.payloadLength == ShortPayloadLength) {
        if (littleEndian) {
          // The length bytes are reversed in place inside the caller's buffer before being read as
          // a big-endian number.
          Array.Reverse(data, index, 2);
        }
        frame.extPayloadLength = BitConverter.ToUInt16(data, index);
        index += 2;
      } else if (frame.payloadLength == LongPayloadLength) {
        if (littleEndian) {
          Array.Reverse(data, index, 8);
        }
        frame.extPayloadLength = (long)BitConverter.ToUInt64(data, index);
        index += 8;
      }
      
      if (frame.mask) {
        frame.maskKey = new byte[4];
        frame.maskKey[0] = data[index];
        frame.maskKey[1] = data[index+1];
        frame.maskKey[2] = data[index+2];
        frame.maskKey[3] = data[index+3];
        index += 4;
      } else {
        frame.maskKey = null;
      }
      
      long payloadSize = frame.payloadLength > MinPayloadLength ? frame.extPayloadLength : frame.payloadLength;
      long available = (long) offset + length - index;
      // A frame whose declared payload runs past the bytes read is rejected, as is a 64-bit length
      // too large to fit a long. For example, a header declaring 126 with extended length 300, but
      // only 200 payload bytes present, returns null.
      if (payloadSize < 0 || payloadSize > available) {
        return null;
      }
      
      // The payload is copied exactly as received; a masking key, if present, is stored in maskKey
      // but not applied here.
      frame.data = null;
      
      int dataLength = frame.length;

      if (dataLength > 0) {
        frame.data = new byte[dataLength];
        Buffer.BlockCopy(data, index, frame.data, 0, dataLength);
      }

      return frame;
    }
  }

  /// <summary>
  /// Per-read-loop state: buffer receives each read, mb gathers bytes until they can be parsed, and
  /// bytesReceived counts the bytes in mb not yet parsed.
  /// </summary>
  private class AlvitiaWebSocketAsyncReceiveState {
    private const int BUFFER_SIZE = 1024;
    public Socket workSocket;
    public long bytesReceived;
    public byte[] buffer = new byte[BUFFER_SIZE];
    public MemoryStream mb = new MemoryStream();
    public Action<Stream> onReceive;
  }
  
  /// <summary>
  /// Tracks one outgoing write: the range of buffer to send, from offset for length bytes, and how
  /// many bytes have been sent so far.
  /// </summary>
  private class AlvitiaWebSocketAsyncSendState {
    public Socket workSocket;
    public byte[] buffer;
    public int length;
    public int offset;
    public int sentBytes;
  }
}
