/*
 * Keeps client-side caches of clan, user and battle info, one per object kind, and handles the
 * informer events the server sends on handler channel 20. Requests go out through a tee that logs
 * and sends them, and answers come back as events. Raw info is routed by kind to its cache, and
 * full profiles are deserialized and given to a one-shot waiter keyed by full object id. Clan
 * search results go to a waiter keyed by a serial number. Cache updates are raised again as
 * Updated with the kind attached, and Load drops pending waiters and reloads every registered
 * cache.
 */
namespace BelriNex.Client.Net {
	using System;
	using System.Collections.Generic;
	using global::Client.Net;
	using Common.Net;
	using global::Common.Nexus;
	using global::Common.Objects;
	using Model.Battle;
	using Model.Clan;
	using Model.Types;
	using global::Model.Types;
	using Model.User;
	using IInformer = BelriNex.Common.Net.IInformer;
	using IInformerEvents = BelriNex.Common.Net.IInformerEvents;
	using IInformerEventsBase = global::Common.Net.IInformerEventsBase;
	using InformerLogger = BelriNex.Common.Net.RPC.InformerLogger;
	using InformerProxy = BelriNex.Common.Net.RPC.InformerProxy;
	using InformerTee = BelriNex.Common.Net.RPC.InformerTee;
	using InformerEventsHandler = BelriNex.Common.Net.RPC.InformerEventsHandler;
	using InformerEventsLogger = BelriNex.Common.Net.RPC.InformerEventsLogger;
	using InformerEventsTee = BelriNex.Common.Net.RPC.InformerEventsTee;
	using InfoIo = BelriNex.Common.Net.RPC.InfoIo;

	public class InfoService: BaseService, IInfoService, IInformerEventsBase, IInformerEvents {
		public readonly KindCache<ClanInfo> Clan;
		public readonly KindCache<UserInfo> User;
		public readonly KindCache<BattleSummaryEx> Battle;


		internal InfoService(Mediator mediator)
			: base(mediator)
		{
			_log = LogMaker.GetClassLogger(LogFactory, typeof(InfoService));
			_informer = new InformerTee(
				new InformerLogger(CommandsLog), new InformerProxy(Session, ObjectId.None));
			// Register stores each cache at the slot equal to its kind value, which is why _caches
			// can be indexed directly by kind here and in the indexer.
			Clan = Register(new KindCache<ClanInfo>(LogFactory, _informer, (int) ObjectKind.Clan, InfoIo.ReadClanInfo));
			User = Register(new KindCache<UserInfo>(LogFactory, _informer, (int) ObjectKind.User, InfoIo.ReadUserInfo));
			Battle = Register(new KindCache<BattleSummaryEx>(LogFactory, _informer, (int) ObjectKind.Battle,
				BattleSummaryIo.ReadBattleSummaryEx));

			// Incoming events pass through a tee, so each one is logged and then handled by this
			// instance.
			Session.ListenHandler(20,
				new InformerEventsHandler(new InformerEventsTee(new InformerEventsLogger(CommandsLog), this), _log));
		}


		public event Action<FullObjectId, IObjectInfo> Updated;


		void IInformerEventsBase.Info(int kind, ObjectId id, byte[] data) {
			// Slots for kinds with no registered cache hold null, and such info is logged as
			// unexpected and dropped.
			var informer = _caches[kind];
			if (informer != null) {
				informer.Upsert(id, data);
			}
			else {
				_log.Error("Unexpected info received: {0}", kind);
			}
		}


		void IInformerEvents.UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo) {
			// The clan info sent with a user profile is cached as well when it is valid, so the
			// user's clan can be shown without a separate request.
			if (clanInfo.Valid()) {
				Clan.Upsert(clanInfo);
			}
			var reader = ThisThread.Reader(data);
			// A fresh User is filled from the profile bytes. Only its summary info goes into the
			// cache; the full object is handed to the waiting callback.
			var user = new User(LogFactory, UserSerialization, Config.Config, id);
			UserSerialization.ReadAll(user, reader);
			User.Upsert(user.CreateInfo());
			Notify(ObjectKind.User, id, user);
		}


		void IInformerEvents.ClanProfile(ObjectId id, ByteView data) {
			var clan = new Clan(ClanSerialization);
			ClanSerialization.ReadAll(clan, ThisThread.Reader(data));
			Notify(ObjectKind.Clan, id, clan);
		}


		void IInformerEvents.BattleData(ObjectId id, ByteView data) {
			var battle = new Battle(BattleSerialization, Config.Config, LogFactory, BattleMode.Replay);
			BattleSerialization.ReadAll(battle, ThisThread.Reader(data));
			Notify(ObjectKind.Battle, id, battle);
		}


		void IInformerEvents.FindResult(int serial, IEnumerable<ClanInfo> clans) {
			Action<IEnumerable<ClanInfo>> waiter;
			// Unknown or already answered serials are ignored. The waiter is removed before it is
			// called, so each callback fires at most once.
			if (_findWaiters != null && _findWaiters.TryGetValue(serial, out waiter)) {
				_findWaiters.Remove(serial);
				waiter(clans);
			}
		}


		/// <summary>
		/// Returns null for a kind that has no registered cache.
		/// </summary>
		public IKindCache this[ObjectKind kind] {
			get { return _caches[(int) kind]; }
		}


		public void RequestUserProfile(ObjectId id, Action<User> callback) {
			RequestProfile(id.User(), obj => callback((User) obj));
		}


		public void RequestClanProfile(ObjectId id, Action<Clan> callback) {
			RequestProfile(id.Clan(), obj => callback((Clan) obj));
		}


		public void RequestBattleProfile(ObjectId id, Action<Battle> callback) {
			RequestProfile(id.Battle(), obj => callback((Battle) obj));
		}


		public void RecommendedClans(bool global, Action<IEnumerable<ClanInfo>> callback) {
			var serial = RegisterFindWaiter(callback);
			// A global search sends country 0; otherwise the current user's country is sent. The
			// user's rating is sent in both cases.
			_informer.RecommendedClans(serial, global ? 0 : Mediator.User.Country, Mediator.User.Rating);
		}


		public void FindClans(string query, Action<IEnumerable<ClanInfo>> callback) {
			var serial = RegisterFindWaiter(callback);
			// Splits only on the space character and drops empty pieces, so "red  fox" gives two
			// words.
			var words = query.Split(new[] { (char)32 }, StringSplitOptions.RemoveEmptyEntries);
			_informer.FindClans(serial, words);
		}


		public void RequestProfile(FullObjectId id, Action<IObject> callback) {
			// A later request for the same id replaces the earlier callback, so only the most
			// recent one is called when the profile arrives.
			_profileWaiters[id] = callback;
			_informer.Profile(id.Kind, id.Id);
		}


		public bool Has(FullObjectId id, bool fetch) {
			return this[(ObjectKind) id.Kind].Has(id.Id, fetch);
		}


		public bool Missing(FullObjectId id) {
			return this[(ObjectKind) id.Kind].Missing(id.Id);
		}


		public FullObjectId MakeUser(ObjectId id) {
			return id.User();
		}


		internal void CustomUserInfo(ObjectId id, Func<UserInfo> factory) {
			User.CustomInfo(id, factory);
		}


		/// <summary>
		/// Clearing the waiters means answers to requests made before Load reach no callback.
		/// _findSerial is not reset, so new search serials cannot match stale ones.
		/// </summary>
		internal void Load() {
			_profileWaiters.Clear();
			_findWaiters = null;
			foreach (var cache in _caches) {
				if (cache != null) {
					cache.Load();
				}
			}
		}

		#region Private members

		private readonly ILogger _log;
		private readonly IInformer _informer;
		/// <summary>
		/// Created lazily by RegisterFindWaiter and set back to null by Load, so FindResult checks
		/// for null.
		/// </summary>
		private Dictionary<int, Action<IEnumerable<ClanInfo>>> _findWaiters;
		private int _findSerial;

		private readonly IKindCache[] _caches = new IKindCache[EnumUtils.MapSize<ObjectKind>()];

		private readonly Dictionary<FullObjectId, Action<IObject>> _profileWaiters =
			new Dictionary<FullObjectId, Action<IObject>>();


		private void Notify(ObjectKind kind, ObjectId id, IObject obj) {
			var fullId = new FullObjectId((int) kind, id);
			Action<IObject> waiter;
			if (_profileWaiters.TryGetValue(fullId, out waiter)) {
				_profileWaiters.Remove(fullId);
				waiter(obj);
			}
		}


		private KindCache<TInfo> Register<TInfo>(KindCache<TInfo> cache) where TInfo: IObjectInfo {
			_caches[cache.Kind] = cache;
			// The kind is copied into a local so the handler adds it to each update from this
			// cache.
			var kind = cache.Kind;
			cache.Updated += (id, info) => OnUpdated(kind, id, info);
			return cache;
		}


		private void OnUpdated(int kind, ObjectId id, IObjectInfo info) {
			if (Updated != null) {
				Updated(new FullObjectId(kind, id), info);
			}
		}


		private int RegisterFindWaiter(Action<IEnumerable<ClanInfo>> callback) {
			if (_findWaiters == null) {
				_findWaiters = new Dictionary<int, Action<IEnumerable<ClanInfo>>>();
			}
			// Pre-increment makes the first serial 1, and each search gets a new one.
			var serial = ++_findSerial;
			_findWaiters.Add(serial, callback);
			return serial;
		}

		#endregion
	}
}
