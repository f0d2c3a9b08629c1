namespace Client.Net {
	using System;
	using System.Collections.Generic;
	using Common.Net;
	using Common.Nexus;

	/// <summary>
	/// The client's end of the game connection: frames calls both ways and routes what the server
	/// sends by channel code.
	///
	/// Frame layout (one frame is one IConnection message; TcpConnection puts an Int32 length,
	/// little-endian, before each). Varints are 7-bit encoded, strings a 7-bit byte count and UTF-8,
	/// DateTime its ticks as Int64:
	///   [7bit code] then, by code:
	///   code &gt; 0, a call on channel code (C2SCode from the client, S2CCode from the server):
	///     [ObjectId target][7bit serial][payload to the end of the frame]
	///     Serial 0 asks for no reply; any other serial is answered with exactly one reply frame.
	///     A server channel given to ListenHandler gets the payload as an object command (7bit
	///     method index, UInt32 hash, arguments) answered through an IReplyWaiter; a channel given
	///     to ListenPacket gets the bare payload.
	///   code 0, a reply to the call numbered serial by the other side:
	///     [7bit serial][7bit InvokationResult][bool hasData][7bit count, bytes: if hasData][string message]
	/// Login (AuthService): a call with a serial on the Authentication channel (3), target None,
	///   payload [7bit 0][UInt32 Signatures.Connection][7bit version][AuthData][string rootKey];
	///   the reply carries [7bit AuthResult][ObjectId user].
	/// Ping (PingService): a call on the ping channel with payload [DateTime sent]; the server
	///   answers on the pong channel with the same payload.
	/// </summary>
	public class Session : IVoidInvoker {
		private const int ReplyCode = 0;

		private readonly IClientContextBase _context;
		private readonly ILogger _log;
		private readonly Dictionary<int, ICommandHandler> _handlers = new Dictionary<int, ICommandHandler>();
		private readonly Dictionary<int, Action<ByteReader>> _packets = new Dictionary<int, Action<ByteReader>>();
		private readonly Dictionary<int, Action<InvokationResult, ByteReader, string>> _calls = new Dictionary<int, Action<InvokationResult, ByteReader, string>>();
		private IConnection _connection;
		/// <summary>
		/// Changes on every Connect and Disconnect; events of an older connection are dropped.
		/// </summary>
		private int _generation;
		private int _lastSerial;

		public Session(IClientContextBase context, LogMaker.Factory logFactory) {
			_context = context;
			_log = logFactory.GetClassLogger(typeof(Session));
		}

		public bool Active {
			get { return _connection != null; }
		}

		/// <summary>
		/// The endpoint the context connected to, kept after the connection ends.
		/// </summary>
		public string EndPoint { get; private set; }

		/// <summary>
		/// Raised when an established connection ends, from either side.
		/// </summary>
		public event Action Disconnected;

		/// <summary>
		/// Raised when a connection is established, before it starts receiving.
		/// </summary>
		internal event Action Connected;

		/// <summary>
		/// Raised when the context could not connect.
		/// </summary>
		internal event Action ConnectFailed;

		public void ListenHandler(int code, ICommandHandler handler) {
			_handlers[code] = handler;
		}

		public void ListenPacket(int code, Action<ByteReader> handler) {
			_packets[code] = handler;
		}

		/// <summary>
		/// Ends the current connection, if any, and connects anew.
		/// </summary>
		public void Connect() {
			_log.Info("Connect()");
			Drop();
			int generation = ++_generation;
			_context.Connect((connection, endPoint) => Post(() => OnConnect(generation, connection, endPoint)));
		}

		public void Disconnect() {
			_log.Info("Disconnect()");
			++_generation;
			Drop();
		}

		/// <summary>
		/// Sends a call that asks for no reply. Calls made while not connected are dropped.
		/// </summary>
		public void Invoke(int kind, ObjectId id, IByteView data) {
			Send(kind, id, 0, data);
		}

		/// <summary>
		/// Sends a call with a serial; reply gets the other side's answer, unless the connection
		/// ends first.
		/// </summary>
		internal void Call(int kind, ObjectId id, IByteView data, Action<InvokationResult, ByteReader, string> reply) {
			if (!Active) {
				_log.Warn("Call {0} while not connected", kind);
				return;
			}
			int serial = ++_lastSerial;
			if (serial <= 0)
				serial = _lastSerial = 1;
			_calls[serial] = reply;
			Send(kind, id, serial, data);
		}

		private void Post(Action action) {
			// A context whose connections raise their events off the game's thread asks for them to
			// be queued.
			if (_context.RequiresEnqueue)
				_context.Enqueue(action, TimeSpan.Zero);
			else
				action();
		}

		private void OnConnect(int generation, IConnection connection, string endPoint) {
			if (generation != _generation) {
				if (connection != null)
					connection.StopReceiving();
				return;
			}
			if (connection == null) {
				_log.Warn("Connect failed: {0}", endPoint);
				if (ConnectFailed != null)
					ConnectFailed();
				return;
			}
			_log.Info("Connected to {0}", endPoint);
			_connection = connection;
			EndPoint = endPoint;
			connection.Data += reader => Post(() => Receive(generation, reader));
			connection.Closed += () => Post(() => OnClosed(generation));
			if (Connected != null)
				Connected();
			if (generation == _generation)
				connection.Start();
		}

		private void OnClosed(int generation) {
			if (generation != _generation)
				return;
			_log.Info("Connection closed");
			++_generation;
			Drop();
		}

		private void Drop() {
			var connection = _connection;
			if (connection == null)
				return;
			_connection = null;
			_calls.Clear();
			connection.StopReceiving();
			if (Disconnected != null)
				Disconnected();
		}

		private void Send(int code, ObjectId id, int serial, IByteView data) {
			var connection = _connection;
			if (connection == null) {
				_log.Warn("Not connected, call {0} dropped", code);
				return;
			}
			var writer = new ByteWriter(32 + (data != null ? data.Count : 0), int.MaxValue);
			writer.Write7BitEncodedInt(code);
			writer.WriteObjectId(id);
			writer.Write7BitEncodedInt(serial);
			if (data != null)
				writer.WriteBytes(data);
			connection.SendData(writer.Data, 0, writer.Position);
		}

		private void SendReply(int generation, int serial, InvokationResult result, IByteView data, string message) {
			if (generation != _generation || _connection == null)
				return;
			var writer = new ByteWriter(32 + (data != null ? data.Count : 0), int.MaxValue);
			writer.Write7BitEncodedInt(ReplyCode);
			writer.Write7BitEncodedInt(serial);
			writer.Write7BitEncodedInt((int)result);
			writer.WriteBool(data != null);
			if (data != null) {
				writer.Write7BitEncodedInt(data.Count);
				writer.WriteBytes(data);
			}
			writer.WriteString(message);
			_connection.SendData(writer.Data, 0, writer.Position);
		}

		private void Receive(int generation, ByteReader frame) {
			if (generation != _generation)
				return;
			int code;
			int serial;
			try {
				code = frame.Read7BitEncodedInt();
				if (code == ReplyCode) {
					ReceiveReply(frame);
					return;
				}
				frame.ReadObjectId();
				serial = frame.Read7BitEncodedInt();
			} catch (Exception e) {
				_log.Error(e, "Bad frame");
				return;
			}
			var waiter = new ReplyWaiter(this, generation, serial);
			try {
				ICommandHandler handler;
				Action<ByteReader> packet;
				if (_handlers.TryGetValue(code, out handler)) {
					handler.ObjectCommand(waiter, frame);
				} else if (_packets.TryGetValue(code, out packet)) {
					packet(frame);
					waiter.Processed(null);
				} else {
					_log.Error("No service for code {0}", code);
					waiter.Failed(InvokationResult.NoService, "No service");
				}
			} catch (Exception e) {
				_log.Error(e, "Command " + code + " failed");
				waiter.Failed(InvokationResult.Unexpected, "Unexpected exception");
			}
		}

		private void ReceiveReply(ByteReader frame) {
			int serial = frame.Read7BitEncodedInt();
			var result = (InvokationResult)frame.Read7BitEncodedInt();
			ByteReader data = null;
			if (frame.ReadBool())
				data = new ByteReader(frame.ReadBytesWithLen());
			string message = frame.ReadString();
			Action<InvokationResult, ByteReader, string> reply;
			if (!_calls.TryGetValue(serial, out reply)) {
				_log.Warn("Reply to unknown call {0}", serial);
				return;
			}
			_calls.Remove(serial);
			reply(result, data, message);
		}

		/// <summary>
		/// Sends the one reply a server command gets; later answers are ignored, and serial 0 sends
		/// none.
		/// </summary>
		private sealed class ReplyWaiter : IReplyWaiter {
			private readonly Session _session;
			private readonly int _generation;
			private readonly int _serial;
			private bool _done;

			public ReplyWaiter(Session session, int generation, int serial) {
				_session = session;
				_generation = generation;
				_serial = serial;
			}

			public void Processed(IByteView data) {
				Reply(InvokationResult.Ok, data, null);
			}

			public void Failed(InvokationResult result, string message) {
				Reply(result, null, message);
			}

			private void Reply(InvokationResult result, IByteView data, string message) {
				if (_done)
					return;
				_done = true;
				if (_serial != 0)
					_session.SendReply(_generation, _serial, result, data, message);
			}
		}
	}
}
