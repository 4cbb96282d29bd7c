/*
 * Keeps one TCP connection to a match server and exchanges framed messages: a one-byte message id,
 * a two-byte big-endian payload length, then the payload. Connect starts an asynchronous connect.
 * Once it succeeds, OnConnect sends a match request and starts a read loop that alternates
 * ReadHeader and ReadPayload on socket callback threads. Each complete message is queued on
 * ExecuteOnMainThread, which Update drains, so decoding and the game callbacks run on Unity's main
 * thread. Outgoing frames pass through _toWrite so that one BeginSend chain runs at a time. Any
 * failure on the live socket ends in OnDisconnect, which resets state and drops the game
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using UnityEngine;
using Firebase.RemoteConfig;
using Firebase.Analytics;
using com.obvovan.reversi.protocol;
using FlatBuffers;
using System.Text.RegularExpressions;


public class NetworkComponent : Singleton<NetworkComponent>
{

    /// <summary>
    /// The live socket, or null when there is none. Connect, Close and CloseIfLive let go of it
    /// before closing it, which lets callbacks from an old socket tell that it is no longer live.
    /// </summary>
    private Socket client;
    private bool isConnected;
    /// <summary>
    /// True while a frame is being sent. WriteNext sets and clears it under the _toWrite lock, and
    /// Send only starts a chain when it is false.
    /// </summary>
    private bool isWriting;
    private bool isFindingMatch;

    /// <summary>
    /// Filled from socket callback threads and drained in Update.
    /// </summary>
    public static readonly ConcurrentQueue<Action> ExecuteOnMainThread = new ConcurrentQueue<Action>();
    /// <summary>
    /// The match, wait, put and finish callbacks are nulled by OnDisconnect. The match and wait
    /// handlers also null their own callback after one call, so subscribers must set them again for
    /// each match.
    /// </summary>
    public Action<Stone[,],bool,com.obvovan.reversi.protocol.Player,com.obvovan.reversi.protocol.Player> OnMatchFound;
    public Action OnMatchWait;
    public Action<Stone[,], bool> OnPut;
    public Action<Stone[,],FinishType,FinishResult,Tuple<int,int>> OnGameFinish;
    public Action OnConnected;
    public Action OnDisconnected;
    
    /// <summary>
    /// TryDequeue keeps going until the queue is empty, so actions queued while draining also run
    /// in this same frame.
    /// </summary>
    void Update()
	{
		Action action;
		while (ExecuteOnMainThread.TryDequeue(out action)) {
			action.Invoke();
		}
	}

    public void Connect(String host)
    {
		// Closes any earlier socket first so that only one connection is ever live. The field is
		// cleared before the close, so the old socket's failing callbacks find it no longer live.
		if (client != null) {
			Socket previous = client;
			client = null;
			previous.Close ();
		}

		client = new Socket ( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
        try
        {
            Debug.Log("[Debug] Connecting to " + host + ":" + FirebaseRemoteConfig.GetValue("pvp_port").StringValue);
            // Uses the first resolved IPv4 address only, as the socket is IPv4; the port comes from
            // the remote config key "pvp_port". A resolve or connect error thrown here is reported
            // as a disconnect.
            client.BeginConnect(new IPEndPoint(Array.Find(Dns.GetHostEntry(host).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork),Convert.ToInt32(FirebaseRemoteConfig.GetValue("pvp_port").LongValue)), OnConnect, client);
        }
        catch (Exception e)
        {
            // A host with no IPv4 address makes Array.Find return null, and the IPEndPoint
            // constructor then throws, which lands here.
            Debug.LogWarning(e.Message);
            OnDisconnect();
        }
    }

    
    /// <summary>
    /// Prefixes data with a three-byte header: the id, then the high and low bytes of the length.
    /// Example: 300 bytes of data give the header {id, 1, 44}. The length field has 16 bits, so
    /// lengths up to 65535 fit.
    /// </summary>
    public void Send(byte id, byte[] data)
    {
        // While no connection is up, frames are dropped, not queued. This is why OnConnect sets
        // isConnected before it calls SendMatchRequest.
        if (!isConnected)
        {
            Debug.LogError("[Error] Send Failed. Because socket already closed.");
            return;
        }
        
        byte[] bytes = new byte[data.Length + 3];
        byte[] header = new byte[]{id, (byte) (data.Length >> 8), (byte) (data.Length)};
        
        System.Buffer.BlockCopy(header, 0, bytes, 0, header.Length);
        System.Buffer.BlockCopy(data, 0, bytes, header.Length, data.Length);
        
        // The queue's lock is held from here through WriteNext's check, which the write chain
        // also runs on the socket's callback thread.
        lock (_toWrite)
        {
            _toWrite.Enqueue(bytes);
            if (!isWriting)
            {
                WriteNext();
            }
        }
    }

    /// <summary>
    /// The field is cleared before the close, so the closed socket's pending callbacks fail through
    /// CloseIfLive and do not report a second disconnect. This call reports the disconnect itself.
    /// </summary>
    public void Close()
    {
        Debug.Log("[Debug] Socket Close...");
        if (client != null)
        {
            Socket closing = client;
            client = null;
            closing.Close();
        }
        OnDisconnect();
    }

    /// <summary>
    /// Runs on a socket callback thread. isConnected is set first because Send drops frames until
    /// then. The read loop then starts with a fresh ReadStateObject that serves every frame of this
    /// connection.
    /// </summary>
    private void OnConnect(IAsyncResult ar)
    {
        Debug.Log("[Debug] OnConnect");

        Socket sock = (Socket) ar.AsyncState;

        // EndConnect throws if the connection failed, and End reports it before any state is set.
        if (End(sock, () => { sock.EndConnect(ar); return 0; }, "connecting") < 0)
        {
            return;
        }
        isConnected = true;
        if (OnConnected != null)
		{
			ExecuteOnMainThread.Enqueue(() => {
				OnConnected();
			});
			
		}

        SendMatchRequest(PlayerRepository.Instance.User.UserId, PlayerRepository.Instance.Token, PlayerRepository.Instance.Timezone);
        ReadStateObject state = new ReadStateObject();
        state.workSocket = sock;
        try
        {
            ReadHeader(state, 0);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
            OnDisconnect();
        }
    }

    /// <summary>
    /// Reads until header holds HeaderSize bytes, resuming at offset after a short read; headerRead
    /// keeps the running count across callbacks. It then reads the payload, or, for an empty
    /// payload, queues its handling and starts the next header.
    /// </summary>
    private void ReadHeader(ReadStateObject state, int offset)
    {
        try
        {
			state.workSocket.BeginReceive(state.header, offset, ReadStateObject.HeaderSize - offset, 0, ar =>
            {
				ReadStateObject readState = (ReadStateObject) ar.AsyncState;
				Socket workSocket = readState.workSocket;
				int bytesRead = this.End(workSocket, () => workSocket.EndReceive(ar), "reading");
				// A negative count means End has already closed the socket and reported the
				// failure.
				if (bytesRead < 0) {
					return;
				}
				// After the check above, only zero reaches this point, and a zero-byte TCP receive
				// means the peer closed the connection.
				if (bytesRead <= 0) {
					Debug.LogWarning("[Error] bytes read less than zero");
					this.Close ();
					return;
				}

				int headerRead = readState.headerRead += bytesRead;
				if (headerRead < ReadStateObject.HeaderSize) {
					this.ReadHeader (readState, headerRead);
					return;
				}
    
				byte messageId = readState.header [0];
				// Big-endian length. Example: bytes 0x01 and 0x2C give 300, which fits the
				// 512-byte buffer; bytes 0x02 and 0x01 give 513, which closes the connection
				// below.
				short payloadLength = (short) ((readState.header [1] << 8) | readState.header [2]);
				// Cleared so that the next frame's header counts from zero.
				readState.headerRead = 0;

				if (payloadLength > readState.buffer.Length) {
					Debug.LogWarning("[Error] payload length " + payloadLength + " exceeds buffer size " + readState.buffer.Length);
					this.Close ();
					return;
				}

				if (payloadLength > 0) {
					Debug.Log("[Debug] Finish Header Read! messageid:" + (char)messageId + " payload length: " + payloadLength);
					this.ReadPayload (readState, messageId, payloadLength, 0);
				} else {
					// With an empty payload only WAIT is acted on; any other id is consumed and
					// dropped.
					ExecuteOnMainThread.Enqueue(() => {
						if (messageId == (byte) MessageType.WAIT) {
                            Debug.Log("[Debug] Finish Header Read! messageid: Waiting for Match");
							this.HandleMatchWait();
						} 
					});

					this.ReadHeader (readState, 0);
				}
            },state);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Exception] Connection close while reading header due to " + e.Message);
            CloseIfLive(state.workSocket);
        }
    }

    /// <summary>
    /// Follows the same resumable pattern as ReadHeader, but reads into buffer and keeps the
    /// running count in bytesRead. Once payloadLength bytes are in, it queues the handler for the
    /// id and starts the next header.
    /// </summary>
    private void ReadPayload(ReadStateObject state, byte messageId, short payloadLength, int offset)
    {
        try
        {
			state.workSocket.BeginReceive(state.buffer, offset, payloadLength - offset, 0, (ar) =>
			{
				ReadStateObject readState = (ReadStateObject)ar.AsyncState;
				Socket workSocket = readState.workSocket;
				int bytesRead = this.End(workSocket, () => workSocket.EndReceive(ar), "reading");
				if (bytesRead < 0)
				{
					return;
				}
				if (bytesRead <= 0)
				{
					Debug.LogWarning("[Error] bytes read less than zero");
					Close();
					return;
				}

				int nextBytesRead = readState.bytesRead += bytesRead;
				if (nextBytesRead < payloadLength)
				{
					this.ReadPayload(readState, messageId, payloadLength, nextBytesRead);
					return;
				}

				
				Debug.Log("[Debug] Finish Read Payload:" + (char)messageId + " length:" + payloadLength);
				// Make Payload
				byte[] payload = new byte[nextBytesRead];
				Buffer.BlockCopy(state.buffer, 0, payload, 0, nextBytesRead);

				ExecuteOnMainThread.Enqueue(() => {
					// Ids other than MATCH, BOARD and FINISH are read and ignored.
					if (messageId == (byte) MessageType.MATCH) {
						this.HandleFoundMatch(payload);
					} else if (messageId == (byte)MessageType.BOARD) {
						this.HandlePutCompleted(payload);
					} else if (messageId == ((byte)MessageType.FINISH)) {
						this.HandleGameFinish(payload);
					}
				});

				// Cleared before the next frame, since this count decides when a payload is
				// complete.
				readState.bytesRead = 0;
				this.ReadHeader(readState, 0);
			}, state);
        }
        catch (Exception e) {
			Debug.LogWarning("[Exception] Connection close while reading payload due to " + e.Message);
            this.CloseIfLive(state.workSocket);
        }
    }

    /// <summary>
    /// Runs a socket's End call and returns its count; -1 when it threw, after CloseIfLive.
    /// </summary>
    private int End(Socket sock, Func<int> end, string doing)
    {
        try
        {
            // A zero count is passed through unchanged, and callers treat it apart from the -1
            // failure value.
            return end();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Exception] Connection close while " + doing + " due to " + e.Message);
            CloseIfLive(sock);
            return -1;
        }
    }

    /// <summary>
    /// A failure on the live socket closes it and reports the disconnect. A socket that Connect or
    /// Close has already let go was closed there, and its failure is only the end of its callbacks.
    /// </summary>
    private void CloseIfLive(Socket sock)
    {
        // The check and the clear are one step, so a Connect on the main thread can't come between.
        if (Interlocked.CompareExchange(ref client, null, sock) == sock)
        {
            sock.Close();
            OnDisconnect();
        }
    }

    /// <summary>
    /// Can run on the main thread (through Close or Connect) or on a callback thread (through
    /// CloseIfLive or OnWriteCompleted). State is reset in place, and only OnDisconnected is queued
    /// for the main thread. Clearing isWriting lets the first Send on the next connection start a
    /// new write chain.
    /// </summary>
    private void OnDisconnect()
    {
        Debug.Log("[Warn] OnDisconnect");
        isFindingMatch = false;
		isConnected = false;
		isWriting = false;
		// Frames still queued belonged to this connection and are not sent on the next one.
		lock (_toWrite) {
			_toWrite.Clear();
		}

        // Drops the game callbacks so a later connection does not fire handlers from the previous
        // match. OnConnected and OnDisconnected stay set.
        OnMatchFound = null;
        OnMatchWait = null;
        OnGameFinish = null;
        OnPut = null;

		if (OnDisconnected != null) {
			ExecuteOnMainThread.Enqueue(() => {
				OnDisconnected();
			});
		}
        
    }
    
    /// <summary>
    /// Strings are created before StartMatchReq because FlatBuffers cannot build nested objects
    /// while a table is open. SizedByteArray returns only the finished bytes, not the builder's
    /// whole 1024-byte starting buffer.
    /// </summary>
    public void SendMatchRequest(String uid, String token, String timezone)
    {
        FlatBufferBuilder builder = new FlatBufferBuilder(1024);
        StringOffset uidOffset = builder.CreateString(uid);
        StringOffset tokenOffset = builder.CreateString(token);
        StringOffset timezoneOffset = builder.CreateString(timezone);
        
        MatchReq.StartMatchReq(builder);
        MatchReq.AddUid(builder, uidOffset);
        MatchReq.AddToken(builder,tokenOffset);
        MatchReq.AddTimezone(builder, timezoneOffset);
        Offset<MatchReq> end = MatchReq.EndMatchReq(builder);
        
        builder.Finish(end.Value);

        Send((byte) MessageType.MATCH_START_REQ, builder.SizedByteArray());
    }
    

    /// <summary>
    /// Takes the next frame under the lock, or clears isWriting when the queue is empty so that the
    /// next Send restarts the chain. Send calls this while already holding the lock; Monitor locks
    /// are re-entrant, so the same thread takes it again without blocking.
    /// </summary>
    private void WriteNext()
    {
        byte[] bytes;
        lock (_toWrite)
        {
            if (_toWrite.Count == 0)
            {
                isWriting = false;
                return;
            }

            isWriting = true;
            
            bytes = _toWrite.Dequeue();
        }
        WriteStateObject state = new WriteStateObject();
        state.workSocket = client;
        state.buffer = bytes;
        state.length = bytes.Length;
        state.totalBytesSent = 0;
        try
        {
            // BeginSend may send fewer bytes than asked for; OnWriteCompleted sends the rest,
            // starting from totalBytesSent.
            client.BeginSend(bytes,0, bytes.Length, 0, OnWriteCompleted, state);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Exception] Connection close while writing due to " + e.Message);
            Close();
        }
    }

    /// <summary>
    /// Example: for a 515-byte frame where 300 bytes go out first, the rest is sent from offset 300
    /// for 215 bytes. When totalBytesSent reaches length, the state is cleared and the next queued
    /// frame starts.
    /// </summary>
    private void OnWriteCompleted(IAsyncResult ar)
    {
        WriteStateObject state = (WriteStateObject) ar.AsyncState;
        Socket handler = state.workSocket;
        int bytesSent = End(handler, () => handler.EndSend(ar), "writing");
        if (bytesSent < 0)
        {
            return;
        }
        Debug.Log("[Debug] OnSendCompleted bytesSent:"+bytesSent);
        if (bytesSent > 0)
        {
            state.totalBytesSent += bytesSent;
            if (state.totalBytesSent < state.length)
            {
                try
                {
                    // try send again
                    handler.BeginSend(state.buffer, state.totalBytesSent, state.length - state.totalBytesSent, 0, OnWriteCompleted, state);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[Exception] Connection close while writing due to " + e.Message);
                    CloseIfLive(handler);
                }
            }
            else {
                // data send complete
				state.workSocket = null;
                state.buffer = null;
                state.length = 0;
                state.totalBytesSent = 0;

                // OnDisconnect clears isWriting, so a disconnect that happened while this frame
                // was in flight stops the chain here.
                if (isWriting)
                {
                    WriteNext();
                }

            }
        }
        else {
            // bytesSent is 0 but no error is written in MSDN. So assume that is closed
            OnDisconnect();
        }
        
    }

    /// <summary>
    /// Unpacks 16 bytes into an 8x8 board at two bits per cell, high pair first. Bytes 2r and 2r+1
    /// hold columns 0-3 and 4-7 of row r. Example: byte 1 = 0b01100000 sets row 0 columns 4 and 5
    /// to BLACK and WHITE, and columns 6 and 7 to NONE; the pair 11 maps to VALID_SIGN. Input
    /// shorter than 16 bytes throws an index error.
    /// </summary>
    Stone[,] MakeBoardFromByteArray(byte[] content)
    {
        Stone[,] board = new Stone[8, 8];

        for (int i = 0; i < 16; i++)
        {
            string binaryValue = Convert.ToString(content[i], 2).PadLeft(8, '0');
            for (int j = 0; j < binaryValue.Length; j += 2)
            {
                string binStone = binaryValue.Substring(j, 2);
                int row = (i / 2);
                int column = (j / 2);

                if (i % 2 == 1)
                {
                    column += 4;
                }

                if (binStone.Equals("00"))
                {
                    board[row, column] = Stone.NONE;
                }
                else if (binStone.Equals("01"))
                {
                    board[row, column] = Stone.BLACK;
                }
                else if (binStone.Equals("10"))
                {
                    board[row, column] = Stone.WHITE;
                }
                else
                {
                    board[row, column] = Stone.VALID_SIGN;
                }

            }
        }
        return board;
    }

    /// <summary>
    /// Logs each byte as eight binary digits. Byte 0 also shows its hex value on its own line,
    /// bytes 1 to 18 show no hex, and later bytes have hex appended. A line break follows each even
    /// index.
    /// </summary>
    void DebugPayload(byte[] content) {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < content.Length; i++)
        {
            string binaryValue = Convert.ToString(content[i], 2).PadLeft(8, '0');
            if (i == 0) {
                builder.Append(binaryValue);
                builder.Append("  ");
                builder.Append(Convert.ToString(content[i],16));
                builder.AppendLine();
            } else if ( 0 < i && i < 19) {

                builder.Append(binaryValue);                
                if (i % 2 == 0)
                {
                    builder.AppendLine();
                }
            } else {

                builder.Append(binaryValue);
                builder.Append(Convert.ToString(content[i],16));
                if (i % 2 == 0)
                {
                    builder.AppendLine();
                }
            }

        }
        Debug.Log("DebugPayload:" + builder.ToString());
    }

    public bool IsFindingMatch
    {
        get
        {
            return isFindingMatch;
        }
    }

    /// <summary>
    /// Only clears the local flag; nothing is sent to the server and the connection stays open.
    /// </summary>
    public void CancelFindingMatch()
    {
        this.isFindingMatch = false;
    }

	/// <summary>
	/// Fires OnMatchWait once and then clears it, so repeated WAIT frames notify only the first
	/// time per subscription.
	/// </summary>
	private void HandleMatchWait() {
		Debug.Log("[Debug] Match Wait!");
        isFindingMatch = true;
		if (OnMatchWait != null) {
			OnMatchWait ();
			OnMatchWait = null;
		}
	}

	/// <summary>
	/// Copies the FlatBuffer board vector into bytes for MakeBoardFromByteArray. It works out the
	/// turn by comparing the player's own piece with the side to move. With no OnMatchFound set,
	/// the match is decoded and then discarded, and OnMatchWait is left as it was.
	/// </summary>
	private void HandleFoundMatch(byte[] content) {

        this.isFindingMatch = false;
		// Found Opponent
		MatchRes matchRes = MatchRes.GetRootAsMatchRes(new ByteBuffer(content));
		int len = matchRes.BoardLength;
		byte[] board = new byte[len];
		for (int j = 0; j < len; j++)
		{
			board[j] = (byte)matchRes.Board(j);
		}

		Stone[,] realBoard =  MakeBoardFromByteArray(board);
		bool isMyTurn = matchRes.Me.Value.Piece == matchRes.Turn;
        if (OnMatchFound != null)
        {
            OnMatchFound(realBoard, isMyTurn, matchRes.Me.Value, matchRes.Opponent.Value);
            OnMatchFound = null;
            if (OnMatchWait != null)
            {
                OnMatchWait = null;
            }
        }
		
    }

    /// <summary>
    /// Unlike the match callbacks, OnPut stays set and fires for every BOARD message until a
    /// disconnect.
    /// </summary>
    private void HandlePutCompleted(byte[] content) {
        BoardRes boardRes = BoardRes.GetRootAsBoardRes(new ByteBuffer(content));
        Int32 len = boardRes.BoardLength;
        byte[] board = new byte[len];
        for (int j = 0; j < len; j++)
        {
            board[j] = (byte)boardRes.Board(j);
        }

        Stone[,] realBoard =  MakeBoardFromByteArray(board);
        if (OnPut != null)
        {
            OnPut(realBoard, boardRes.Turn);
        }
        
    }

    /// <summary>
    /// The tuple holds AllTimePreELO first and AllTimeELO second. OnGameFinish also stays set after
    /// it fires.
    /// </summary>
    void HandleGameFinish(byte[] content) {

        FinishRes finishRes = FinishRes.GetRootAsFinishRes(new ByteBuffer(content));
        Int32 len = finishRes.BoardLength;
        byte[] board = new byte[len];
        for (int j = 0; j < len; j++)
        {
            board[j] = (byte)finishRes.Board(j);
        }

        Stone[,] realBoard =  MakeBoardFromByteArray(board);

        if (OnGameFinish != null)
        {
            OnGameFinish(realBoard, finishRes.Type, finishRes.Result, new Tuple<int, int>(finishRes.AllTimePreELO, finishRes.AllTimeELO));
        }
       
    }

    /// <summary>
    /// One instance per connection, reused for every frame of its read loop. A payload longer than
    /// BufferSize makes ReadHeader close the connection.
    /// </summary>
    public class ReadStateObject
	{
		public Socket workSocket;

		public const int HeaderSize = 3;
		public const int BufferSize = 512;
		public int bytesRead;
		public int headerRead;
		public byte[] header = new byte[HeaderSize];
		public byte[] buffer = new byte[BufferSize];
	}

    /// <summary>
    /// One instance per frame in flight. length and totalBytesSent track partial sends.
    /// </summary>
    public class WriteStateObject
    {
        public Socket workSocket;
        public byte[] buffer;
        public int length;
        public int totalBytesSent;
    }

	/// <summary>
	/// Frames waiting to be sent, oldest first. It is also the lock for the queue and for
	/// isWriting, and every access in this class takes that lock.
	/// </summary>
	public readonly Queue<byte[]> _toWrite = new Queue<byte[]>();
}
