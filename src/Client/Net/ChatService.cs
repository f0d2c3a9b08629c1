/*
 * Client side of the chat. Server events arrive through the IChatEvents methods and update the
 * message list, the length limit and the mute state, while Enter, Message, Complaint and Mute send
 * requests out through IChat and IUserBase. Complaint replies are matched to their callbacks by a
 * command number, and ignored users are kept in a sorted local list.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Model;
using Model.Messages;

namespace Client.Net
{
	public class ChatService : IChatEvents
	{
		private readonly ILogger _log;

		private readonly MediatorBase _mediator;
		public readonly Messages Messages;
		private readonly IChat _chat;
		private readonly IUserBase _user;

		private readonly List<ObjectId> _ignored = new List<ObjectId>();

		public event Action<ObjectId, DateTime, ObjectId> Muted;
		public event Action Options;
		public event Action<ObjectId> IgnoreUser;

		/// <summary>
		/// Incremented before use, so the first complaint is sent with command 2.
		/// </summary>
		int _lastCommand = 1;
		readonly Dictionary<int, Action<ComplaintReply>> _complaintRequests = new Dictionary<int, Action<ComplaintReply>>();

		public ChatService(MediatorBase mediator, IChat chat, IUserBase user)
		{
			_log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(ChatService));
			_mediator = mediator;
			// List 0 keeps this message list in memory only, because Messages skips storage when
			// its list id is 0.
			Messages = mediator.CreateMessages(0);
			_chat = chat;
			_user = user;
			// Until the server sends options, -1 makes Message reject every string, since any
			// length exceeds it.
			MaxMessageLen = -1;
		}

		void IChatEvents.Options(int maxMessageLen)
		{
			MaxMessageLen = maxMessageLen;
			if (Options != null)
				Options();
		}

		void IChatEvents.Message(StoredMessage message)
		{
			Messages.Add(message, false);
		}

		void IChatEvents.Muted(ObjectId victim, DateTime muteEnd, ObjectId actor)
		{
			// Only a mute of the current user updates the mediator, but the Muted event fires for
			// every victim.
			if (victim == _mediator.Auth.User)
				_mediator.Muted(muteEnd);
			if (Muted != null)
				Muted(victim, muteEnd, actor);
		}

		void IChatEvents.ComplaintReply(int command, ComplaintReply reply)
		{
			Action<ComplaintReply> callback;
			// A reply with no waiting callback, or a repeated reply for a command already used, is
			// dropped.
			if (_complaintRequests.TryGetValue(command, out callback))
			{
				_complaintRequests.Remove(command);
				callback(reply);
			}
		}

		public int Room { get; private set; }
		public int MaxMessageLen { get; private set; }

		public void Enter(int room)
		{
			_log.Info("Enter({0})", room);
			Room = room;
			_user.EnterChat(room);
		}

		public void Message(string message)
		{
			if (message.Length > MaxMessageLen)
			{
				_log.Error("Too long message: {0}, allowed: {1}", message.Length, MaxMessageLen);
				return;
			}
			_chat.Message(message);
		}

		public void Complaint(ObjectId id, Action<ComplaintReply> callback)
		{
			int command = ++_lastCommand;
			if (callback != null)
				_complaintRequests.Add(command, callback);
			_user.SendComplaint(command, id);
		}

		public void Mute(ObjectId victim, DateTime expires)
		{
			_user.Mute(victim, expires);
		}

		public void Ignore(ObjectId id)
		{
			// The list stays sorted so BinarySearch works, and a negative result is the complement
			// of the insertion point. Ignoring an id that is already ignored changes nothing and
			// raises no event.
			var index = _ignored.BinarySearch(id);
			if (index < 0)
			{
				_ignored.Insert(~index, id);
				if (IgnoreUser != null)
					IgnoreUser(id);
			}
		}

		public bool Ignored(ObjectId id)
		{
			return _ignored.BinarySearch(id) >= 0;
		}
	}
}
