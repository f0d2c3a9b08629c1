namespace Client.Net {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Common.Net;
	using Common.Net.RPC;
	using Common.Nexus;

	/// <summary>
	/// Logs in on every new connection and serves the account calls: linking devices by code and
	/// finding friends. The login goes as a call on the Authentication channel (layout in Session);
	/// link and friend calls go through the IAuthentication proxy, and their answers come back as
	/// IAuthenticationEvents.
	/// </summary>
	public class AuthService : IAuthenticationEvents {
		/// <summary>
		/// The channel AuthenticationProxy invokes on.
		/// </summary>
		private const int AuthenticationCode = 3;
		/// <summary>
		/// Generated methods count from 1, so 0 marks the login.
		/// </summary>
		private const int LoginMethod = 0;
		/// <summary>
		/// Link codes are shown and typed in base 32, five bits a character.
		/// </summary>
		private const string CodeAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

		private readonly ILogger _log;
		private readonly MediatorBase _mediator;
		private readonly int _version;
		private readonly IAuthentication _proxy;
		private readonly string _rootKey;
		/// <summary>
		/// The login is sent and its answer not yet in.
		/// </summary>
		private bool _waiting;
		private bool _authed;
		private Action<string, DateTime> _linkCallback;
		private int _lastCommand;
		private readonly Dictionary<int, Action<IList<KeyValuePair<string, ObjectId>>>> _friendRequests = new Dictionary<int, Action<IList<KeyValuePair<string, ObjectId>>>>();

		public AuthService(MediatorBase mediator, int version, IAuthentication proxy, string rootKey) {
			_log = mediator.LogFactory.GetClassLogger(typeof(AuthService));
			_mediator = mediator;
			_version = version;
			_proxy = proxy;
			_rootKey = rootKey;
			User = ObjectId.None;
			mediator.Session.Connected += Login;
			mediator.Session.ConnectFailed += ConnectFailed;
			mediator.Session.Disconnected += SessionClosed;
		}

		/// <summary>
		/// The user of the last successful login.
		/// </summary>
		public ObjectId User { get; private set; }

		/// <summary>
		/// The outcome of each connect: the server's answer, or ConnectionFailure when no answer
		/// came. On anything but Success the session is already closed.
		/// </summary>
		public event Action<AuthResult> Authed;
		/// <summary>
		/// Raised when a logged-in session ends.
		/// </summary>
		public event Action Closed;
		public event Action<ObjectId, byte[]> Switched;
		public event Action<ObjectId, SwitchResult> SwitchFailed;

		/// <summary>
		/// True for a code that can be typed back from what RequestLink shows: base-32 characters
		/// (either case) of a whole number of bytes.
		/// </summary>
		public static bool CheckCode(string code) {
			if (string.IsNullOrEmpty(code))
				return false;
			// Unpadded base 32 never leaves 1, 3 or 6 characters over.
			int rest = code.Length % 8;
			if (rest == 1 || rest == 3 || rest == 6)
				return false;
			foreach (char c in code) {
				if (CodeAlphabet.IndexOf(char.ToUpperInvariant(c)) < 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Asks for a code that links another device to this user; callback gets it with its expiry.
		/// </summary>
		public void RequestLink(Action<string, DateTime> callback) {
			_linkCallback = callback;
			_proxy.RequestLink();
		}

		/// <summary>
		/// Switches this device to the user a code from RequestLink belongs to. Switched or
		/// SwitchFailed follows.
		/// </summary>
		public void ApplyLink(string code) {
			_log.Info("ApplyLink({0})", code);
			_proxy.Switch(User, _mediator.GetCredentials(true), DecodeCode(code));
		}

		/// <summary>
		/// Adds a social network login to this user, so it can sign in with it too.
		/// </summary>
		public void ExtraCredentials(AuthData data) {
			_proxy.ExtraCredentials(data);
		}

		public void FindFriends(UserCredentialsType type, IEnumerable<string> ids, Action<IList<KeyValuePair<string, ObjectId>>> callback) {
			int command = ++_lastCommand;
			_friendRequests[command] = callback;
			_proxy.FindFriends(command, type, ids);
		}

		void IAuthenticationEvents.LinkCode(byte[] code, DateTime expires) {
			var callback = _linkCallback;
			_linkCallback = null;
			if (callback != null)
				callback(EncodeCode(code), expires);
		}

		void IAuthenticationEvents.OtherIds(IList<ObjectId> ids) {
			_log.Info("OtherIds({0})", ids.Count);
		}

		void IAuthenticationEvents.Switched(ObjectId id, byte[] token) {
			_log.Info("Switched({0})", id);
			if (Switched != null)
				Switched(id, token);
		}

		void IAuthenticationEvents.Friends(int command, IList<KeyValuePair<string, ObjectId>> friends) {
			Action<IList<KeyValuePair<string, ObjectId>>> callback;
			if (_friendRequests.TryGetValue(command, out callback)) {
				_friendRequests.Remove(command);
				if (callback != null)
					callback(friends);
			}
		}

		void IAuthenticationEvents.SwitchFailed(ObjectId id, SwitchResult reason) {
			_log.Info("SwitchFailed({0}, {1})", id, reason);
			if (SwitchFailed != null)
				SwitchFailed(id, reason);
		}

		private void Login() {
			var credentials = _mediator.GetCredentials(true);
			_log.Info("Login({0}, {1})", credentials.Type, credentials.Id);
			var writer = ThisThread.Writer();
			writer.Write7BitEncodedInt(LoginMethod);
			writer.WriteUInt32((uint)Signatures.Connection);
			writer.Write7BitEncodedInt(_version);
			AuthDataIo.WriteAuthData(writer, credentials);
			writer.WriteString(_rootKey);
			_waiting = true;
			_authed = false;
			_mediator.Session.Call(AuthenticationCode, ObjectId.None, writer, LoginReply);
		}

		private void LoginReply(InvokationResult result, ByteReader data, string message) {
			if (!_waiting)
				return;
			_waiting = false;
			if (result != InvokationResult.Ok || data == null) {
				_log.Error("Login failed: {0} {1}", result, message);
				Fail(AuthResult.ConnectionFailure);
				return;
			}
			var answer = (AuthResult)data.Read7BitEncodedInt();
			var user = data.ReadObjectId();
			_log.Info("Authed({0}, {1})", answer, user);
			if (answer != AuthResult.Success) {
				Fail(answer);
				return;
			}
			User = user;
			_authed = true;
			Raise(AuthResult.Success);
		}

		private void Fail(AuthResult result) {
			_mediator.Session.Disconnect();
			Raise(result);
		}

		private void ConnectFailed() {
			Raise(AuthResult.ConnectionFailure);
		}

		private void SessionClosed() {
			_linkCallback = null;
			_friendRequests.Clear();
			if (_waiting) {
				_waiting = false;
				Raise(AuthResult.ConnectionFailure);
			} else if (_authed) {
				_authed = false;
				if (Closed != null)
					Closed();
			}
		}

		private void Raise(AuthResult result) {
			if (Authed != null)
				Authed(result);
		}

		private static string EncodeCode(byte[] code) {
			var text = new StringBuilder((code.Length * 8 + 4) / 5);
			int buffer = 0;
			int bits = 0;
			foreach (byte b in code) {
				buffer = buffer << 8 | b;
				bits += 8;
				while (bits >= 5) {
					bits -= 5;
					text.Append(CodeAlphabet[buffer >> bits & 31]);
				}
			}
			if (bits > 0)
				text.Append(CodeAlphabet[buffer << 5 - bits & 31]);
			return text.ToString();
		}

		private static byte[] DecodeCode(string code) {
			var result = new byte[code.Length * 5 / 8];
			int buffer = 0;
			int bits = 0;
			int index = 0;
			foreach (char c in code) {
				buffer = buffer << 5 | CodeAlphabet.IndexOf(char.ToUpperInvariant(c));
				bits += 5;
				if (bits >= 8) {
					bits -= 8;
					result[index++] = (byte)(buffer >> bits);
				}
			}
			return result;
		}
	}
}
