/*
 * Caches decoded info objects of one kind by ObjectId and keeps the informer from being asked
 * twice for the same id. Fetch answers from a fresh entry at once. Otherwise it records the
 * callback in _requesting and asks the informer once per id. The answer comes back through Upsert,
 * which fills the cache or marks the id missing, runs the waiting callbacks and then raises
 * Updated. Entries expire three minutes after they are stored, and one custom id is served from a
 * factory instead of the cache.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Model.Types;

namespace Client.Net
{
	public class KindCache<TInfo> : IKindCache
		where TInfo : IObjectInfo
	{
		private readonly ILogger _log;
		private readonly IInformerBase _informer;
		private readonly int _kind;
		private readonly Func<ByteReader, TInfo> _read;
		private Func<TInfo> _customFactory;
		readonly Dictionary<ObjectId, CacheEntry<TInfo>> _cache = new Dictionary<ObjectId, CacheEntry<TInfo>>();
		private ObjectId _customId = ObjectId.None;
		private readonly HashSet<ObjectId> _missing = new HashSet<ObjectId>();

		/// <summary>
		/// A key present with a null list means a request is in flight with no callbacks, and its
		/// presence alone blocks a repeat GetInfo.
		/// </summary>
		readonly Dictionary<ObjectId, List<Action<TInfo>>> _requesting =
			new Dictionary<ObjectId, List<Action<TInfo>>>();

		public KindCache(LogMaker.Factory logFactory, IInformerBase informer, int kind, Func<ByteReader, TInfo> read)
		{
			_log = LogMaker.GetClassLogger(logFactory, "Client.Net.KindCache");
			_informer = informer;
			_kind = kind;
			_read = read;
		}

		public int Kind { get { return _kind; } }
		public event Action<ObjectId, TInfo> Updated;

		/// <summary>
		/// Returns true only when a fresh entry answered at once. Example: Fetch(a, cb1) sends one
		/// request, Fetch(a, cb2) just joins the list, and the reply then calls cb1 and then cb2.
		/// </summary>
		public bool Fetch(ObjectId id, Action<TInfo> callback)
		{
			_log.Debug("Fetch({0})", id);
			if (id == ObjectId.None)
			{
				_log.Error("Fetch none {0}: {1}", _kind, Environment.StackTrace);
				return false;
			}
			{
				CacheEntry<TInfo> entry;
				if (_cache.TryGetValue(id, out entry))
				{
					// An expired entry is dropped and the id is requested again, as on a miss.
					if (DateTime.UtcNow >= entry.Expires)
					{
						_cache.Remove(id);
					}
					else
					{
						if (callback != null)
							callback(entry.Info);
						return true;
					}
				}

				List<Action<TInfo>> list;
				if (_requesting.TryGetValue(id, out list))
				{
					if (callback != null)
					{
						if (list == null)
							_requesting[id] = list = new List<Action<TInfo>>();
						list.Add(callback);
					}
					return false;
				}

				if (callback != null)
				{
					list = new List<Action<TInfo>> {callback};
					_requesting.Add(id, list);
				}
				else
					_requesting.Add(id, null);
			}
			_informer.GetInfo(_kind, id);
			return false;
		}

		public bool Fetch(ObjectId id)
		{
			return Fetch(id, null);
		}
		public bool Missing(ObjectId id)
		{
			return _missing.Contains(id);
		}

		public bool Has(ObjectId id, bool fetch)
		{
			if (id == ObjectId.None)
			{
				return false;
			}
			// Has ignores expiry, so a stale entry still counts as present.
			if (id == _customId)
				return true;
			if (_cache.ContainsKey(id))
			{
				return true;
			}
			if (fetch)
			{
				Fetch(id);
			}
			return false;
		}

		public void Reset(ObjectId id)
		{
			if (id.Valid)
				_cache.Remove(id);
		}

		public TInfo Get(ObjectId id, bool fetch = true)
		{
			if (!id.Valid)
				return default(TInfo);
			if (id == _customId)
				return _customFactory();
			CacheEntry<TInfo> value;
			if (_cache.TryGetValue(id, out value))
			{
				// A stale entry is still returned while a refresh is requested.
				if (fetch && value.Expires < DateTime.UtcNow)
				{
					Fetch(id);
				}
				return value.Info;
			}
			if (fetch)
			{
				Fetch(id);
			}
			return default(TInfo);
		}

		public void Load()
		{
			_cache.Clear();
			_missing.Clear();
			// Pending callbacks are discarded too, so replies to earlier requests find no waiters.
			_requesting.Clear();
		}

		public void Upsert(TInfo info)
		{
			_cache[info.Id] = new CacheEntry<TInfo> {Info = info, Expires = DateTime.UtcNow + TimeSpan.FromMinutes(3)};
			NotifyCallbacks(info.Id, info);
			if (Updated != null) Updated(info.Id, info);
		}
		
		public void Upsert(ObjectId id, byte[] data)
		{
			if (data != null && data.Length > 0)
			{
				var reader = ThisThread.Reader(data);
				var info = _read(reader);
				Upsert(info);
			}
			else
			{
				_log.Warn("No info for: {0}", id);
				// Null data (empty on the wire) means the server has no such object: it is marked missing and waiters
				// get default(TInfo).
				_missing.Add(id);
				var info = default(TInfo);
				NotifyCallbacks(id, info);
				if (Updated != null) Updated(id, info);
			}
		}

		public void CustomInfo(ObjectId id, Func<TInfo> factory)
		{
			_customId = id;
			_customFactory = factory;
		}

		private void NotifyCallbacks(ObjectId id, TInfo info)
		{
			List<Action<TInfo>> list;
			if (_requesting.TryGetValue(id, out list))
			{
				_requesting.Remove(id);
				if (list != null)
				{
					foreach (var callback in list)
					{
						callback(info);
					}
				}
			}
		}
	}
}
