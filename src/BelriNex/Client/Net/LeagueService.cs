/*
 * Requests league tables from the server and keeps only the latest one received. Each request
 * increments a serial, remembers the requested id and sends Get through a new logging proxy bound
 * to that id. Replies arrive on handler channel 22 and are accepted only when their serial matches
 * the latest request, so answers to superseded requests are dropped. An accepted league is
 * deserialized, stored with a type and id taken from the remembered id, and raised through
 * LeagueReceived.
 */
namespace BelriNex.Client.Net {
	using System;
	using Common.Net;
	using global::Common.Nexus;
	using global::Common.Objects;
	using Model;
	using LeagueProxy = BelriNex.Common.Net.RPC.LeagueProxy;
	using LeagueLogger = BelriNex.Common.Net.RPC.LeagueLogger;
	using LeagueTee = BelriNex.Common.Net.RPC.LeagueTee;
	using LeagueEventsHandler = BelriNex.Common.Net.RPC.LeagueEventsHandler;
	using LeagueEventsLogger = BelriNex.Common.Net.RPC.LeagueEventsLogger;
	using LeagueEventsTee = BelriNex.Common.Net.RPC.LeagueEventsTee;

	public class LeagueService: BaseService, ILeagueEvents {
		public event Action<LeagueType, long, League> LeagueReceived;


		internal LeagueService(Mediator mediator)
			: base(mediator)
		{
			_serialization = new LeagueSerialization(LogFactory, true, false);
			var log = LogMaker.GetClassLogger(mediator.LogFactory, typeof (LeagueService));
			Session.ListenHandler(22,
				new LeagueEventsHandler(new LeagueEventsTee(new LeagueEventsLogger(CommandsLog), this), log));
		}


		void ILeagueEvents.League(int serial, ByteView data) {
			if (serial == _requestSerial) {
				var league = new League(_serialization, int.MaxValue);
				_serialization.ReadAll(league, ThisThread.Reader(data));
				League = league;
				// The type comes from the Hi part of the remembered id (1, 2 or 3 from the request
				// methods below), and LeagueId from its Lo part.
				LeagueType = (LeagueType) _requestedId.Hi;
				LeagueId = _requestedId.Lo;
				if (LeagueReceived != null) {
					LeagueReceived(LeagueType, LeagueId, league);
				}
			}
		}


		public LeagueType LeagueType { get; private set; }
		public long LeagueId { get; private set; }
		public League League { get; private set; }


		public void RequestMyLeague() {
			// Packs League into the upper 32 bits and XORs LeagueIndex into the lower ones, e.g.
			// League 3 and index 5 give (3 << 32) ^ 5 = 12884901893.
			Request(new ObjectId(2, ((long) City.User.League << 32) ^ City.User.LeagueIndex));
		}


		public void RequestTop(int country = 0) {
			Request(new ObjectId(1, country));
		}


		public void RequestClanTop(int country = 0) {
			Request(new ObjectId(3, country));
		}


		#region Private members

		private readonly IBlockSerialization<League> _serialization;
		private int _requestSerial;
		private ObjectId _requestedId;


		private void Request(ObjectId id) {
			var serial = ++_requestSerial;
			_requestedId = id;
			// A new proxy is built for each request because the target id is bound into the proxy
			// and into its logger.
			var proxy = new LeagueTee(new LeagueLogger(CommandsLog, id), new LeagueProxy(Session, id));
			proxy.Get(serial);
		}

		#endregion
	}
}
