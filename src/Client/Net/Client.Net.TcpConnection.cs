namespace Client.Net {
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Common.Net;
	using Common.Nexus;

	/// <summary>
	/// IConnection over a connected TCP socket. On the wire each frame is an Int32 byte count
	/// (little-endian) and that many bytes: SendData sends one frame, and Data is raised once per
	/// received frame, on the receiving thread, with a reader over the frame's own bytes. Closed is
	/// raised once, whichever side ends the connection; StopReceiving ends it from this side.
	/// </summary>
	public class TcpConnection : IConnection {
		private readonly Socket _socket;
		private readonly ILogger _log;
		private readonly object _sendLock = new object();
		private volatile bool _receiving;
		private int _closed;

		public TcpConnection(Socket socket, ILogger log) {
			_socket = socket;
			_log = log;
			_socket.NoDelay = true;
			RemoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
			LocalEndPoint = (IPEndPoint)socket.LocalEndPoint;
		}

		public event Action<ByteReader> Data;
		public event Action Closed;

		public IPEndPoint RemoteEndPoint { get; private set; }
		public IPEndPoint LocalEndPoint { get; private set; }

		public void Start() {
			_receiving = true;
			new Thread(Receive) {IsBackground = true, Name = "TcpConnection " + RemoteEndPoint}.Start();
		}

		public void StopReceiving() {
			_receiving = false;
			Close();
		}

		public void SendData(byte[] data, int offset, int count) {
			var frame = new byte[4 + count];
			ByteWriter.WriteUInt32(frame, 0, (uint)count);
			Buffer.BlockCopy(data, offset, frame, 4, count);
			try {
				lock (_sendLock) {
					for (int sent = 0; sent < frame.Length;)
						sent += _socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
				}
			} catch (Exception e) {
				if (_closed == 0)
					_log.Warn(e, "Send failed");
				Close();
			}
		}

		private void Receive() {
			var header = new byte[4];
			try {
				while (_receiving && ReadFully(header)) {
					int length = header[0] | header[1] << 8 | header[2] << 16 | header[3] << 24;
					if (length < 0)
						throw new InvalidDataException("Bad frame length " + length);
					var body = new byte[length];
					if (!ReadFully(body) || !_receiving)
						break;
					var data = Data;
					if (data != null)
						data(new ByteReader(body));
				}
			} catch (Exception e) {
				if (_receiving)
					_log.Warn(e, "Receive failed");
			}
			Close();
		}

		/// <summary>
		/// False when the other side ended the stream first.
		/// </summary>
		private bool ReadFully(byte[] buffer) {
			for (int read = 0; read < buffer.Length;) {
				int count = _socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
				if (count == 0)
					return false;
				read += count;
			}
			return true;
		}

		private void Close() {
			if (Interlocked.Exchange(ref _closed, 1) != 0)
				return;
			try {
				_socket.Shutdown(SocketShutdown.Both);
			} catch (SocketException) {
			}
			_socket.Close();
			var closed = Closed;
			if (closed != null)
				closed();
		}
	}
}
