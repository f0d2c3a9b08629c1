/*
 * Keeps help requests by id and passes lock, release and commit calls to the matching request.
 * Each public change that finds its request marks the shared modified-blocks tracker. A request is
 * dropped once its used count reaches its total.
 */
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.Clan
{
	public class HelpRequests: IEnumerable<HelpRequest>
	{
		private readonly ModifiedBlocksBase _modified;
		private readonly Dictionary<long, HelpRequest> _helpRequests = new Dictionary<long, HelpRequest>();

		public HelpRequests(ModifiedBlocksBase modified)
		{
			_modified = modified;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Remove(long id)
		{
			_helpRequests.Remove(id);
			Modified();
		}

		public void Add(long id, ObjectId user, int total, int used)
		{
			_helpRequests.Add(id, new HelpRequest(id, user, total, used));
			Modified();
		}

		/// <summary>
		/// Returns the request's Target only when the id exists and the request accepts the lock;
		/// otherwise it returns ObjectId.None and marks nothing modified.
		/// </summary>
		public ObjectId Lock(ObjectId user, long id, int weight)
		{
			HelpRequest request;
			if (_helpRequests.TryGetValue(id, out request) &&
			    (request.Lock(user, weight)))
			{
				Modified();
				return request.Target;
			}
			return ObjectId.None;
		}

		public void Release(ObjectId user, long id, int weight)
		{
			HelpRequest request;
			if (_helpRequests.TryGetValue(id, out request))
			{
				request.Release(user, weight);
				Modified();
			}
		}

		/// <summary>
		/// Once Used reaches or passes Total after the commit, the request leaves the collection
		/// but is still returned.
		/// </summary>
		public HelpRequest Commit(ObjectId user, long id, int weight)
		{
			HelpRequest request;
			if (_helpRequests.TryGetValue(id, out request))
			{
				request.Commit(weight);
				if (request.Used >= request.Total)
				{
					_helpRequests.Remove(id);
				}
				Modified();
			}
			return request;
		}

		public IEnumerator<HelpRequest> GetEnumerator()
		{
			return _helpRequests.Values.GetEnumerator();
		}

		/// <summary>
		/// Unlike the public Add, this does not mark the tracker modified; a duplicate id throws,
		/// as with any Dictionary.Add.
		/// </summary>
		internal void Add(HelpRequest request)
		{
			_helpRequests.Add(request.Id, request);
		}

		private void Modified()
		{
			_modified.Set(3);
		}

		/// <summary>
		/// Yields id and Used pairs in dictionary order.
		/// </summary>
		public IEnumerable<KeyValuePair<long, int>> Short()
		{
			foreach (var request in _helpRequests)
			{
				yield return new KeyValuePair<long, int>(request.Key, request.Value.Used);
			}
		}

	}
}
