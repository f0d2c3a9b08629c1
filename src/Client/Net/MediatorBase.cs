/*
 * Builds and owns the client's shared services: the session, the message factory, the storage and
 * info proxies, and the AuthService. It also keeps login credentials in local storage.
 * GetCredentials chooses between explicit AuthData, stored credentials, the device id and an empty
 * File credential. A successful account switch stores the new credentials and reconnects, and
 * rejected credentials are moved aside so the next attempt falls back to the device. DoEnter
 * raises Enter and then connects the session.
 */
using System;
using System.Text;
using Common.Net;
using Common.Nexus;
using LocalStorage;
using Model;
using Model.Messages;
using Model.Types;

namespace Client.Net
{
	public abstract class MediatorBase : IBugEvents, IBugReporter
	{
		private const string CredentialsKey = "Credentials";

		private readonly ILogger _log;

		public readonly Session Session;
		protected internal readonly IClientContextBase Context;
		public readonly MessageFactory MessageFactory;
		public readonly IStorage StorageProxy;
		internal readonly IInfoService InfoProxy;
		public readonly LogMaker.Factory LogFactory;

		public readonly AuthService Auth;
		public event Action Enter;
		public event Action<string, string> BugEx;

		public AuthData? AuthData;
		private IStorage _storage;

		protected MediatorBase(IClientContextBase context, int version, Func<Session, IAuthentication> authFactory, string rootKey, Func<ILogger, int, ByteReader, IMessageBody> readBody)
		{
			Context = context;
			LogFactory = context.CreateLogFactory();
			_log = LogMaker.GetClassLogger(LogFactory, typeof(MediatorBase));
			Session = new Session(context, LogFactory);
			MessageFactory = new MessageFactory(LogFactory, readBody);
			StorageProxy = new StorageProxy(this);
			InfoProxy = new InfoServiceProxy(this);
			// The session is created first because the authentication factory receives it.
			Auth = new AuthService(this, version, authFactory(Session), rootKey);
			Auth.Authed += Authed;
			Auth.Switched += sp;
		}

		public abstract IInfoService InfoService { get; }
		public abstract IUserBase UserBaseProxy { get; }

		void IBugEvents.BugReportEx(string message, string extra)
		{
			_log.Error("BUG EX: {0}", message);
			if (BugEx != null)
				BugEx(message, extra);
		}

		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public IStorage Storage { get { return _storage ?? (_storage = Context.CreateStorage()); } }

		public abstract void Muted(DateTime muteEnd);

		public void Enqueue(Action action, TimeSpan delay)
		{
			Context.Enqueue(action, delay);
		}

		public Messages CreateMessages(int list)
		{
			return new Messages(LogFactory, StorageProxy, MessageFactory, InfoService, list);
		}

		public void Report(string message)
		{
			_log.Error("BUG: {0}", message);
		}

		protected internal void DoEnter()
		{
			_log.Info("DoEnter()");
			if (Enter != null)
				Enter();
			Session.Connect();
		}

		internal AuthData GetCredentials(bool useStored)
		{
			// Credentials are chosen in this order: explicit AuthData, then stored credentials
			// when useStored is set, then the device id as UTF-8 bytes, then a File credential
			// with no data.
			if (AuthData != null)
				return AuthData.Value;
			var data = useStored ? Storage.Load(CredentialsKey) : null;
			var result = new AuthData();
			if (data != null && data.Length > 0)
			{
				result = ReadCredentials(data);
			}
			else
			{
				result.Id = ObjectId.None;
				var deviceId = Context.DeviceId;
				if (deviceId != null)
				{
					result.Type = UserCredentialsType.DeviceId;
					result.Data = Encoding.UTF8.GetBytes(deviceId);
				}
				else
				{
					result.Type = UserCredentialsType.File;
					result.Data = null;
				}
			}
			return result;
		}

		private static AuthData ReadCredentials(byte[] temp)
		{
			// The stored layout is a 64-bit user id followed by a length-prefixed token, as
			// StoreCredentials writes it. The type is always read back as File.
			var reader = new ByteReader(temp);
			return new AuthData
			{
				Id = new ObjectId(reader.ReadInt64()),
				Type = UserCredentialsType.File,
				Data = reader.ReadBytesWithLen()
			};
		}

		private void StoreCredentials(ObjectId user, byte[] token)
		{
			var writer = ThisThread.Writer();
			writer.WriteInt64(user.Value);
			writer.WriteBytesWithLen(token);
			Storage.Store(CredentialsKey, writer.Data, 0, writer.Position);
		}

		private void Authed(AuthResult result)
		{
			if (result == AuthResult.UnknownCredentials)
			{
				// Rejected credentials are copied to a key suffixed with the user id, and the main
				// key is overwritten with zero bytes. GetCredentials(true) then treats it as empty
				// and falls back to the device id.
				byte[] old = Storage.Load(CredentialsKey);
				if (old != null && old.Length > 0)
				{
					AuthData data = ReadCredentials(old);
					Storage.Store("Credentials_" + data.Id, old, 0, old.Length);
					Storage.Store(CredentialsKey, old, 0, 0);
				}
			}
		}

		void sp(ObjectId user, byte[] token)
		{
			// An invalid id means the switch failed, so nothing is stored and no reconnect
			// happens.
			if (user.Valid)
			{
				StoreCredentials(user, token);
				DoEnter();
			}
			else
				_log.Warn("Switch failed");
		}
	}
}
