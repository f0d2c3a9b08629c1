/*
 * Shows chat messages for either the clan or the global channel as a recycled vertical list,
 * newest first, with an optional greeting element. Incoming messages are measured through a
 * SizeCalculator, and its callback inserts each one with AddItem. AddItem drops repeated ids,
 * places each message by time and applies any removal or edit that arrived before the message was
 * listed. Removals and edits for ids not yet in Items wait in _removedMessages and
 * _changedMessages until then. Message elements are pooled in a stack and the greeting in one
 * slot. Init(bool) must run before SetItems or any message call, since it creates the size
 * calculator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Client;
using Client.Net;
using Common.Nexus;
using Model.Unity.DebugMenu;
using BelriNex.Game.Ui;
using BelriNex.Model.Messages;
using BelriNex.Unity.Client.Interfaces;
using BelriNex.Unity.Game.Ui.Chests;
using BelriNex.Unity.Game.Ui.Miner;
using BelriNex.Unity.Game.Ui.UnityWrappers;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Model.Messages;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ChatMessagesScrollOptimizer : VerticalScrollOptimizer<ChatItemContent, ChatElement>
	{
		public GameObject Prefab;
		public ChatElement GreetingElement;
		public RectTransform TempElementsRoot;

		/// <summary>
		/// Set in Init; picks the list title and is passed to every message content.
		/// </summary>
		bool _isClanChat;
		bool _visible;
		ChatElement _unusedGreeting;
		/// <summary>
		/// Pool of hidden message elements; GetNewEntry reuses these before creating new ones from
		/// Prefab.
		/// </summary>
		readonly SimpleStack<ChatMessage> _unusedMessages = new SimpleStack<ChatMessage>(4);
		/// <summary>
		/// Ids of messages already added, so AddItem skips a second arrival of the same id.
		/// </summary>
		readonly HashSet<long> _messageIds = new HashSet<long>();
		/// <summary>
		/// Ids removed before their message reached Items, created lazily; AddItem drops such a
		/// message once and forgets the id.
		/// </summary>
		HashSet<long> _removedMessages;
		/// <summary>
		/// Edits for messages not yet in Items, keyed by id; AddItem applies and deletes each
		/// entry, and the map goes back to null once it is empty.
		/// </summary>
		Dictionary<long, Message> _changedMessages;

		/// <summary>
		/// Set by every OnContentChanged; UpdateContentOnRemove clears it and skips its delayed
		/// refresh if it is set again during the wait.
		/// </summary>
		bool _contentChanged;
		SizeCalculator<Message> _sizeCalculator;

		public ChatMessagesScrollOptimizer()
		{
			
		}

		public override bool Visible
		{
			get { return _visible; }
		}

		void Awake()
		{
			// Resets shown elements when the language changes; OnDestroy unsubscribes so the
			// handler does not outlive this component.
			Lang.Instance.LanguageChanged += ResetContent;
		}

		void OnDestroy()
		{
			Lang.Instance.LanguageChanged -= ResetContent;
		}
		
		public void Init(bool isClanChat)
		{
			Init();
			_isClanChat = isClanChat;
			// Prepares five pooled instances of the message prefab.
			Share.Pools.UiPool.CreatePool(Prefab, 5);
			// The calculator gets TempElementsRoot, a factory for entries from Prefab and a
			// content builder, and keys each message by negated ticks, so newer messages have
			// smaller keys.
			_sizeCalculator = new SizeCalculator<Message>(TempElementsRoot,
				m => -m.Time.Ticks, () => GetNewEntry(Prefab), (m, a) => new ChatMessageContent(Vector2.zero, _isClanChat, m, a, true));
		}
		
		public void SetItems(global::Client.Net.Messages messages)
		{
			var title = _isClanChat ? "Clan" : "Global";
			SetContent(new List<ChatItemContent>(), title);
			// Clearing the ids lets messages from the previous fill be added again.
			_messageIds.Clear();
			_sizeCalculator.Reset();
			if (messages != null)
			{
				OnNewMessages(messages);
			}

			// The greeting is attached to ContentRoot and added with its own element and current
			// rect size, not with a pooled entry.
			if (GreetingElement != null)
			{
				GreetingElement.Init();
				GreetingElement.Transform.SetParent(ContentRoot);
				var rect = GreetingElement.Rect.rect;
				AddItem(new ChatItemContent(new Vector2(rect.width, rect.height)), GreetingElement);
				GreetingElement.GameObject.SetActive(true);
			}
		}

		public void OnMessageChanged(global::Client.Net.Messages messages, long id)
		{
			// Edits for ids missing from the given collection are ignored.
			var index = messages.IndexOf(id);
			if (index < 0)
			{
				return;
			}
			
			var message = messages[index];
            // Only the first matching item is measured again; when none matches, the edit waits in
            // _changedMessages for AddItem.
            for (var i = 0; i < Items.Count; i++)
			{
				var ms = Items[i].Key as ChatMessageContent;
				if (ms != null)
				{
					if (ms.Message.Id == id)
					{
						var itemId = i;
						// The size arrives through a callback, and Items may have shifted by then,
						// so the callback checks that the saved index is in range and still holds
						// this id before replacing the content; otherwise the edit is dropped.
						_sizeCalculator.CalcMessageItemSize(message, size =>
						{
							if (itemId >= 0 && itemId < Items.Count)
							{
								ms = Items[itemId].Key as ChatMessageContent;
								if (ms != null)
								{
									if (ms.Message.Id == message.Id)
									{
										ItemChanged(itemId, new ChatMessageContent(size, _isClanChat, message, OnContentChanged, false),
											true);
									}
								}
							}
						});
						return;
					}
				}
			}
			if (_changedMessages == null)
			{
				_changedMessages = new Dictionary<long, Message>();
			}
			_changedMessages[id] = message;
		}

		public void OnMessageRemoved(IEnumerable<long> ids)
		{
			// Each id leaves the id set; an id not found in Items is remembered so that a later
			// AddItem of it is discarded.
			foreach (var id in ids)
			{
				_messageIds.Remove(id);
				var found = false;
				for (var i = 0; i < Items.Count; i++)
				{
					var ms = Items[i].Key as ChatMessageContent;
					if (ms != null)
					{
						if (ms.Message.Id == id)
						{
							RemoveItem(i, false);
							found = true;
							break;
						}
					}
				}
				
				if (!found)
				{
					if (_removedMessages == null)
					{
						_removedMessages = new HashSet<long>();
					}
					_removedMessages.Add(id);
				}
			}
			// While the object is active, the layout refresh waits one second in
			// UpdateContentOnRemove; an inactive object cannot run coroutines, so it refreshes at
			// once.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(UpdateContentOnRemove(1f));
			}
			else
			{
				OnContentChanged();
				ResetOnEnable();
			}
		}
		
		public void OnNewMessages(IEnumerable<Message> messages)
		{
			// Sorting ascending by time and walking from the end feeds the newest message first.
			// Example: times 1, 3, 2 sort to 1, 2, 3 and are measured in the order 3, 2, 1.
			var list = messages.ToList();
			list.Sort((m1, m2) => m1.Time>=m2.Time ? 1 : -1);
			int id = 0;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				var m = list[i];
				// Messages from ignored senders are skipped only when their message type calls for
				// removal.
				if (Share.Client.Chat.Ignored(m.Header.From)
				    && ChatMessage.RemoveIfIgnore(m.Header.MessageType()))
				{
					continue;
				}
				// Each size callback passes the next value of id as the position, counting from 0
				// in callback order; AddItem then corrects the position by time.
				_sizeCalculator.CalcMessageItemSize(m, size => AddItem(new ChatMessageContent(size, _isClanChat, m, OnContentChanged, false), id++));
			}
		}

		public void Ignore(ObjectId id)
		{
			// Removes every message from the given sender; i steps back after a removal so the
			// item that moved into slot i is checked too.
			for (var i = 0; i < Items.Count; i++)
			{
				var ms = Items[i].Key as ChatMessageContent;
				if (ms != null)
				{
					var message = ms.Message;
					if (message.Header.From == id)
					{
						RemoveItem(i, false);
						i--;
					}
				}
			}
			OnContentChanged();
		}

		public override void AddItem(ChatItemContent item, int pos)
		{
			// A message whose id was removed earlier is dropped and its id forgotten, so only that
			// one arrival is lost.
			var msg = item as ChatMessageContent;
			if (_removedMessages != null && msg!=null)
			{
				if (_removedMessages.Contains(msg.Message.Id))
				{
					_removedMessages.Remove(msg.Message.Id);
					return;
				}
			}
			// Positions past the end are clamped, which appends the item.
			if (pos > Items.Count)
			{
				pos = Items.Count;
			}
			if (msg != null)
			{
				if (_messageIds.Contains(msg.Message.Id))
				{
					return;
				}
				_messageIds.Add(msg.Message.Id);
				// Walks pos back past older messages, then forward past newer ones, keeping Items
				// in descending time; a non-message item stops either walk. Example: times 10, 8,
				// 5 and a new 7 at pos 3: 5 is older, so pos becomes 2, and 8 stops the walk; 5 is
				// not newer, so 7 lands at index 2, giving 10, 8, 7, 5.
				while (pos > 0)
				{
					var ms = Items[pos - 1].Key as ChatMessageContent;
					if (ms != null)
					{
						if (ms.Message.Time < msg.Message.Time)
						{
							pos--;
							continue;
						}
					}
					break;
				}
				while (pos < Items.Count)
				{
					var ms = Items[pos].Key as ChatMessageContent;
					if (ms != null)
					{
						if (ms.Message.Time > msg.Message.Time)
						{
							pos++;
							continue;
						}
					}
					break;
				}
			}
			
			base.AddItem(item, pos);
			
			// A waiting edit for this id replaces the content just inserted and keeps its measured
			// size.
			if (_changedMessages != null && msg != null)
			{
				Message message;
				if (_changedMessages.TryGetValue(msg.Message.Id, out message))
				{
					ItemChanged(pos, new ChatMessageContent(item.Size, _isClanChat, message, OnContentChanged, false),
						true);
					_changedMessages.Remove(msg.Message.Id);
					if (_changedMessages.Count == 0)
					{
						_changedMessages = null;
					}
				}
			}
		}
		
		IEnumerator UpdateContentOnRemove(float delay)
		{
			// Cleared before the wait; any OnContentChanged during the delay sets it again, and
			// then this refresh is skipped.
			_contentChanged = false;
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			if (!_contentChanged)
			{
				OnContentChanged();
				ResetOnEnable();
			}
		}
		
		void ResetContent()
		{
			// Only items with a bound element are reset.
			foreach (var item in Items)
			{
				if (item.Value != null)
				{
					item.Value.Reset();
				}
			}
		}

		protected override void OnContentChanged(bool holdBorder = true)
		{
			base.OnContentChanged(holdBorder);
			_contentChanged = true;
		}

		protected override void ClearUnusedItems<T>(SimpleStack<T> stack)
		{
			// Hands the stack to the generic helper, naming the element type and the message
			// subtype.
			ClearUnusedItems<ChatElement, ChatMessage>(stack as SimpleStack<ChatElement>);
		}

		protected override ChatElement GetNewEntry(ChatItemContent item)
		{
			// Message content gets a pooled element or a new one. Any other content is the
			// greeting, which exists only once, so a request while it is in use logs an error and
			// returns null.
			if (item is ChatMessageContent)
			{
				if (_unusedMessages.Count <= 0)
				{
					return GetNewEntry();
				}
				return _unusedMessages.Pop();
			}
			if (_unusedGreeting == null)
			{
				Debug.LogErrorFormat("Getting non message chat entry, but greeting is not unused");
				return null;
			}
			
			var result = _unusedGreeting;
			_unusedGreeting = null;
			return result;
		}

		protected override void HideEntry(ChatElement item, bool disable = true)
		{
			// Message elements go back to the stack and anything else to the greeting slot; the
			// object is deactivated in every case.
			if (item is ChatMessage)
			{
				_unusedMessages.Push((ChatMessage) item);
			}
			else
			{
				_unusedGreeting = item;
			}
			item.GameObject.SetActive(false);
		}

		protected override IEnumerable<ChatElement> HiddenEntries()
		{
			// Yields the greeting first, then the pooled message elements.
			if (_unusedGreeting != null)
			{
				yield return _unusedGreeting;
			}
			var msgs = _unusedMessages.GetEnumerator();
			while (msgs.MoveNext())
			{
				yield return msgs.Current;
			}
		}

		protected override ChatElement GetNewEntry()
		{
			var entry = GetNewEntry(Prefab) as ChatMessage;
			// Elements read Visible through this delegate, so they see the current flag at the
			// moment they ask.
			entry.ScrollVisible = () => Visible;
			return entry;
		}

		public void SetVisible(bool value)
		{
			// When shown, refreshes the content and, if the object is active, collects messages
			// flagged NeedToRebuild so their layouts are rebuilt on the next frame.
			_visible = value;
			if (value)
			{
				OnContentChanged();
				if (gameObject.activeInHierarchy)
				{
					var rects = new List<RectTransform>();
					for (var i = 0; i < Items.Count; i++)
					{
						var m = Items[i].Value as ChatMessage;
						if (m != null && m.NeedToRebuild)
						{
							rects.Add(m.Rect);
						}
					}
					if (rects.Count > 0)
					{
						StartCoroutine(RebuildRects(rects));
					}
				}
			}
		}

		IEnumerator RebuildRects(List<RectTransform> rects)
		{
			// Waits one frame, marks each rect for layout rebuild, then restores the last vertical
			// content position.
			yield return null;
			for (var i = 0; i < rects.Count; i++)
			{
				LayoutRebuilder.MarkLayoutForRebuild(rects[i]);
			}
			SetScroll(LastContentPos.y, false);
		}
	}
}
