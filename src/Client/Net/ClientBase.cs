/*
 * Forwards connection control, authentication data, purchases and storage access to a shared
 * MediatorBase. Also adds helpers for queueing actions with no delay and for shifting times
 * between the local and server clocks.
 */
using System;
using Common.Net;
using Common.Nexus;
using LocalStorage;

namespace Client.Net
{
	public abstract class ClientBase
	{
		private readonly ILogger _log;
		protected readonly MediatorBase so;

		protected ClientBase(MediatorBase mediator)
		{
			so = mediator;
			_log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(ClientBase));
		}

		public event Action Disconnected
		{
			// Handlers attach straight to the session's own event.
			add { so.Session.Disconnected += value; }
			remove { so.Session.Disconnected -= value; }
		}

		public LogMaker.Factory LogFactory { get { return so.LogFactory; } }
		protected Session Session { get { return so.Session; } }
		public bool SessionActive { get { return Session.Active; } }
		public string SessionEndPoint { get { return Session.EndPoint; } }
		/// <summary>
		/// Credentials set here take precedence over stored ones when the mediator builds its
		/// credentials.
		/// </summary>
		public AuthData? AuthData { get { return so.AuthData; } set { so.AuthData = value; } }

		public void Enter()
		{
			so.DoEnter();
		}

		public void Disconnect()
		{
			_log.Debug("Disconnect()");
			so.Session.Disconnect();
		}

		public void Purchase(UserCredentialsType type, string receipt)
		{
			so.UserBaseProxy.Purchase(type, receipt);
		}

		public void PingStorage()
		{
			// Reading Storage makes the mediator create it on first use, and only a null result is
			// reported.
			IStorage storage = so.Storage;
			if (storage == null)
				_log.Error("Null storage");
		}
	}

	public static class ClientContextBaseUtils
	{
		public static void Enqueue(this IClientContextBase context, Action action)
		{
			context.Enqueue(action, TimeSpan.Zero);
		}
	}

	public static class ServerDeltaProviderUtils
	{
		public static DateTime LocalToServer(this IServerDeltaProvider provider, DateTime time)
		{
			// MinValue and MaxValue pass through unchanged as open-ended markers, because shifting
			// them could overflow. Otherwise, with a delta of +5 s, local 12:00:00 becomes
			// 12:00:05 server time.
			if (time == DateTime.MinValue || time == DateTime.MaxValue)
				return time;
			return time + provider.ServerDelta;
		}

		public static DateTime ServerToLocal(this IServerDeltaProvider provider, DateTime time)
		{
			if (time == DateTime.MinValue || time == DateTime.MaxValue)
				return time;
			return time - provider.ServerDelta;
		}
	}
}
