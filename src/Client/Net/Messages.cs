/*
 * Keeps an ordered list of chat messages, sorted by time and then id, with an unread counter. When
 * the list id is non-zero, it also keeps a copy in local storage, where record 0 holds the unread
 * state. A new message goes straight into the list only when nothing is queued and the info
 * service already has its sender and every mentioned object; otherwise it joins a FIFO queue. Each
 * info update runs CheckQueue, which releases queued messages in order once their lookups finish
 * and announces them in one New event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Model;
using Model.Messages;

namespace Client.Net
{
	internal class MessageComparer : IComparer<Message>
	{
		public static readonly MessageComparer Instance = new MessageComparer();

		public int Compare(Message x, Message y)
		{
			// Ties in time fall back to the id, so two messages compare equal only when both
			// match. AddMessage relies on this to spot an update of a message it already holds.
			int result = x.Time.CompareTo(y.Time);
			if (result != 0)
				return result;
			return x.Id.CompareTo(y.Id);
		}
	}

	public class Messages : IEnumerable, IList<Message>
	{
		private readonly ILogger _log;
		private readonly LocalStorage.IStorage _storage;
		private readonly MessageFactory _factory;
		private readonly IInfoService _infoService;
		private readonly int _list;
		public ObjectId AutoReadFrom;

		public int Unread { get; private set; }
		public long LastMessage { get; private set; }
		public event Action<IEnumerable<Message>> New;
		public event Action<long> Changed;
		public event Action<IEnumerable<long>> Removed;
		public event Action<int> UnreadChanged;

		readonly List<Message> _messages = new List<Message>();
		readonly Deque<Message> _queue = new Deque<Message>();
		readonly List<long> _delayed = new List<long>();
		readonly List<FullObjectId> _firstIds = new List<FullObjectId>();

		public Messages(LogMaker.Factory logFactory, LocalStorage.IStorage storage, MessageFactory factory, IInfoService infoService, int list)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(Messages));
			_storage = storage;
			_factory = factory;
			_infoService = infoService;
			_list = list;
			infoService.Updated += delegate { CheckQueue(); };
		}

		#region IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		public void Load()
		{
			_messages.Clear();
			LastMessage = 0;
			Unread = 0;
			_queue.Clear();
			_delayed.Clear();
			_firstIds.Clear();
			if (_list != 0)
			{
				try
				{
					var loaded = _storage.ListLoad(_list);
					foreach (var item in loaded)
					{
						// Record id 0 is the state record written by StoreState, and every other
						// record is a serialized message.
						if (item.Id == 0)
						{
							LoadState(item.Data);
						}
						else
						{
							var message = _factory.CreateMessage(item.Data);
							LastMessage = Math.Max(LastMessage, message.Id);
							_messages.Add(message);
						}
					}
				}
				catch (Exception e)
				{
					// A failure anywhere drops everything loaded so far, including an unread count
					// already read from the state record.
					_log.Error("Load messages failed: {0}", e);
					_messages.Clear();
					LastMessage = 0;
					Unread = 0;
				}
			}
			// Sorting restores the time-then-id order that AddMessage's binary search needs.
			_messages.Sort(MessageComparer.Instance);
			NotifyUnreadChanged();
		}

		public void MarkRead()
		{
			Unread = 0;
			StoreState();
			NotifyUnreadChanged();
		}

		public int IndexOf(long id)
		{
			for (int i = 0; i != _messages.Count; i++)
			{
				if (_messages[i].Id == id)
					return i;
			}
			return -1;
		}

		public bool Remove(long id)
		{
			for (int i = 0; i != _messages.Count; i++)
			{
				if (_messages[i].Id == id)
				{
					_messages.RemoveAt(i);
					if (_list != 0)
						_storage.ListDelete(_list, id);
					if (Removed != null)
						Removed(new[] {id});
					return true;
				}
			}
			return false;
		}

		public void AddAll(IEnumerable<StoredMessage> messages)
		{
			var temp = new List<KeyValuePair<StoredMessage, ByteView>>();
			foreach (var stored in messages)
			{
				// An empty ByteView has no data, which tells DoAddAll to serialize the message
				// itself before storing it.
				temp.Add(new KeyValuePair<StoredMessage, ByteView>(stored, new ByteView()));
			}

			DoAddAll(temp);
		}

		public void AddAll(ByteReader reader)
		{
			var temp = new List<KeyValuePair<StoredMessage, ByteView>>();
			while (reader.Left > 0)
			{
				// The byte range of each record is kept so it can be stored as received, without
				// being written again.
				int start = reader.Position;
				var stored = StoredMessageIo.ReadStoredMessage(reader);
				temp.Add(new KeyValuePair<StoredMessage, ByteView>(stored, new ByteView(reader.Data, start, reader.Position - start)));
			}

			DoAddAll(temp);
		}

		public Message Add(StoredMessage message, bool store, bool notify = true)
		{
			// With store false there are no bytes, so nothing is written to storage even for a
			// persistent list.
			ByteWriter writer = store ? ThisThread.Writer() : null;
			if (writer != null)
			{
				StoredMessageIo.WriteStoredMessage(writer, message);
			}
			return Add(message, writer, notify);
		}

		public Message Add(StoredMessage storedMessage, IByteView data, bool notify = true)
		{
			var message = _factory.CreateMessage(storedMessage);
			if (_list != 0 && data != null)
			{
				_storage.ListAdd(_list, message.Id, data.Data, data.Offset, data.Count);
			}
			// A queued message is not in the list yet, and the caller gets default(Message).
			if (TryAdd(message, notify))
				return message;
			return default(Message);
		}

		public int RemoveWhere(Predicate<Message> func)
		{
			IList<long> removed = null;
			// Storage deletes happen inside the predicate, and Removed fires once with all removed
			// ids instead of once per message.
			int count = _messages.RemoveAll(message =>
			{
				bool remove = func(message);
				if (remove)
				{
					if (_list != 0)
						_storage.ListDelete(_list, message.Id);
					if (removed == null)
						removed = new List<long>();
					removed.Add(message.Id);
				}
				return remove;
			});
			if (removed != null && Removed != null)
				Removed(removed);
			return count;
		}

		#region IEnumerable implementation

		public IEnumerator<Message> GetEnumerator()
		{
			return _messages.GetEnumerator();
		}

		#endregion

		#region ICollection implementation

		public void Add(Message item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(Message item)
		{
			return _messages.Contains(item);
		}

		public void CopyTo(Message[] array, int arrayIndex)
		{
			_messages.CopyTo(array, arrayIndex);
		}

		public bool Remove(Message item)
		{
			throw new NotSupportedException();
		}

		public int Count { get { return _messages.Count; } }
		/// <summary>
		/// The list changes only through the StoredMessage-based methods, and the mutating IList
		/// members throw NotSupportedException.
		/// </summary>
		public bool IsReadOnly { get { return true; } }

		#endregion

		#region IList implementation

		public int IndexOf(Message item)
		{
			return _messages.IndexOf(item);
		}

		public void Insert(int index, Message item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public Message this[int index]
		{
			get { return _messages[index]; }
			set
			{
				// Replaces in place without touching storage and without re-sorting.
				_messages[index] = value;
				if (Changed != null)
					Changed(value.Id);
			}
		}

		#endregion

		public void DebugSetUnread(int value)
		{
			Unread = value;
			StoreState();
			NotifyUnreadChanged();
		}

		private void DoAddAll(List<KeyValuePair<StoredMessage, ByteView>> temp)
		{
			temp.Sort(AddAllComparer.Instance);
			IList<Message> milestones = null;
			foreach (var pair in temp)
			{
				// Messages are added without individual events. Those added at once are announced
				// together in one New call, and queued ones are announced later by CheckQueue.
				Message nextMessage = pair.Value.Data == null ? Add(pair.Key, true, false) : Add(pair.Key, pair.Value, false);
				if (nextMessage.Id != 0)
				{
					if (milestones == null)
						milestones = new List<Message>();
					milestones.Add(nextMessage);
				}
			}
			if (milestones != null && New != null)
				New(milestones);
		}

		private bool TryAdd(Message message, bool notify)
		{
			// A message with complete info still waits if anything is queued, so it is never added
			// ahead of an earlier queued message.
			bool ready = _queue.Count == 0;
			if (CheckInfo(message, ready))
			{
				if (ready)
				{
					AddMessage(message, notify);
					return true;
				}
			}
			// A queued message with the same id is replaced and keeps its place in the queue.
			bool found = false;
			for (int i = 0; i != _queue.Count; i++)
			{
				if (_queue[i].Id == message.Id)
				{
					_queue[i] = message;
					found = true;
				}
			}
			if (!found)
				_queue.AddToBack(message);
			return false;
		}

		private bool CheckInfo(Message message, bool fill)
		{
			// Missing ids are recorded only for the message at the head of the queue (fill true).
			// Has(id, true) also starts fetching them.
			if (fill)
				_firstIds.Clear();

			FullObjectId from = _infoService.MakeUser(message.Header.From);
			bool result = _infoService.Has(from, true);
			if (fill && !result)
				_firstIds.Add(from);
			IEnumerable<FullObjectId> ids = message.Body != null ? message.Body.MentionedObjects() : null;
			if (ids != null)
			{
				foreach (FullObjectId id in ids)
				{
					if (id.Id.Empty || _infoService.Has(id, true))
						continue;
					if (fill)
						_firstIds.Add(id);
					result = false;
				}
			}
			return result;
		}

		private void AddMessage(Message message, bool notify)
		{
			int index = _messages.BinarySearch(message, MessageComparer.Instance);
			if (index >= 0)
			{
				_messages[index] = message;
				// A message already in the list is replaced. Changed is skipped while its id is in
				// _delayed, because the pending New event will report it.
				if (notify && Changed != null && _delayed.IndexOf(message.Id) == -1)
					Changed(message.Id);
				return;
			}
			LastMessage = Math.Max(LastMessage, message.Id);
			_messages.Insert(~index, message);
			// Messages from AutoReadFrom are added without counting as unread.
			bool addUnread = message.Header.From != AutoReadFrom;
			if (addUnread)
				Unread++;
			StoreState();
			if (notify && New != null)
				New(new[] {message});
			if (addUnread)
				NotifyUnreadChanged();
		}

		private void CheckQueue()
		{
			while (_queue.Count > 0)
			{
				// Ids are checked from the end. An id that is neither known nor reported missing
				// stops the drain until the next update. Returning here also puts off the New
				// event for messages already moved, which stay in _delayed until a later call
				// finishes.
				while (_firstIds.Count > 0)
				{
					FullObjectId id = _firstIds[_firstIds.Count - 1];
					if (!_infoService.Has(id, false) && !_infoService.Missing(id))
						return;
					_firstIds.RemoveAt(_firstIds.Count - 1);
				}
				Message message = _queue.RemoveFromFront();
				AddMessage(message, false);
				_delayed.Add(message.Id);
				// The new head's missing ids replace _firstIds before the next round.
				if (_queue.Count > 0)
					CheckInfo(_queue[0], true);
			}
			if (_delayed.Count > 0)
			{
				var list = new List<Message>();
				foreach (long id in _delayed)
				{
					for (int i = 0; i != _messages.Count; i++)
					{
						if (_messages[i].Id == id)
						{
							list.Add(_messages[i]);
							break;
						}
					}
				}
				if (New != null)
					New(list);
				_delayed.Clear();
			}
		}

		private void LoadState(byte[] data)
		{
			ByteReader reader = ThisThread.Reader(data);
			// The first value is the format number written by StoreState and is skipped.
			reader.Read7BitEncodedInt();
			Unread = reader.Read7BitEncodedInt();
		}

		private void StoreState()
		{
			if (_list != 0)
			{
				var data = ThisThread.Writer();
				// Record layout is format number 1 followed by the unread count, both 7-bit
				// encoded and stored under id 0.
				data.Write7BitEncodedInt(1);
				data.Write7BitEncodedInt(Unread);
				LocalStorage.StorageUtils.ListAdd(_storage, _list, 0, data);
			}
		}

		private void NotifyUnreadChanged()
		{
			if (UnreadChanged != null)
				UnreadChanged(Unread);
		}
	}
}
