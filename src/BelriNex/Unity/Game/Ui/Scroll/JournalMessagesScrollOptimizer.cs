/*
 * Shows the journal as a virtual vertical list and picks one of three pooled prefabs for each row
 * by message type: battle, clan invite or plain text. Hidden rows go onto one stack per row type
 * and are reused before new instances are created. Battle and invite rows get fixed sizes. Plain
 * text rows are measured by a SizeCalculator, and each is inserted from its size callback,
 * followed by a height recalculation at the end of the frame. Init must run before SetItems,
 * OnItemChanged or OnNewMessage, because it creates the calculator and the pools.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class JournalMessagesScrollOptimizer : VerticalScrollOptimizer<JournalMessageItemContent, JournalMessageItem>
    {
        /// <summary>
        /// Each value is also the index of its prefab in MessageViewPrefabs, through the int cast
        /// in MessageViewPrefab.
        /// </summary>
        public enum MessageView
        {
            Battle,
            ClanInvite,
            TextMessage
        }

        /// <summary>
        /// Array order must follow MessageView: battle at 0, clan invite at 1, text message at 2.
        /// </summary>
        [Header("0 - для боя")]
        [Header("1 - приглашение в клан")]
        [Header("2 - сообщение")]
        public GameObject[] MessageViewPrefabs;

        /// <summary>
        /// Parent handed to the size calculator for the temporary rows it measures with.
        /// </summary>
        public Transform TempElementsRoot;

        /// <summary>
        /// Hidden rows, one stack per concrete row type; HideEntry fills them and GetNewEntry
        /// drains them, each starting with capacity 4.
        /// </summary>
        private readonly SimpleStack<Home.JournalBattlePanelElements>
            _unusedBattleElements = new SimpleStack<Home.JournalBattlePanelElements>(4);

        private readonly SimpleStack<Home.JournalClanInvitePanelElements>
            _unusedInviteElements = new SimpleStack<Home.JournalClanInvitePanelElements>(4);

        private readonly SimpleStack<Home.JournalMessagePanelElements>
            _unusedElements = new SimpleStack<Home.JournalMessagePanelElements>(4);

        /// <summary>
        /// Null until Init runs; SetItems and CalcItemSize dereference it.
        /// </summary>
        private SizeCalculator<global::Model.Messages.Message> _sizeCalculator;
        /// <summary>
        /// Passed to the calculator and also used by SetItems, where every eighth text row
        /// schedules a height recalculation.
        /// </summary>
        private const int TempItemsNum = 8;

        /// <summary>
        /// Throws if MessageViewPrefabs has fewer entries than the requested view index.
        /// </summary>
        private GameObject MessageViewPrefab(MessageView view)
        {
            return MessageViewPrefabs[(int) view];
        }

        /// <summary>
        /// Repeat calls return early. The pools get 4 battle, 3 invite and 7 text instances. The
        /// calculator's key is the negated time, so a later message gets a smaller key. Its
        /// measuring rows always come from the text-message view, and the content it builds is
        /// flagged new and uses MessageItemSize's estimate.
        /// </summary>
        public override void Init()
        {
            if (Inited)
                return;

            base.Init();

            Share.Pools.UiPool.CreatePool(MessageViewPrefab(MessageView.Battle), 4);
            Share.Pools.UiPool.CreatePool(MessageViewPrefab(MessageView.ClanInvite), 3);
            Share.Pools.UiPool.CreatePool(MessageViewPrefab(MessageView.TextMessage), 7);

            _sizeCalculator = new SizeCalculator<global::Model.Messages.Message>
                (TempElementsRoot,
                    msg => -msg.Time.Ticks,
                    () => GetNewEntry(_unusedElements, MessageView.TextMessage),
                    (msg, action) => new JournalMessageItemContent(msg, true, MessageItemSize(msg), action, true),
                    TempItemsNum);
        }

        /// <summary>
        /// Battle rows take their size from the prefab, falling back to 815x160. Invites are a
        /// fixed 815x140. Every other type gets 815x60, which is kept only where no measurement is
        /// made.
        /// </summary>
        private Vector2 MessageItemSize(global::Model.Messages.Message msg)
        {
            switch (msg.Header.MessageType())
            {
                case Model.Messages.MessageType.MailAttack:
                case Model.Messages.MessageType.MailDefence:
                    return ItemSize(MessageViewPrefab(MessageView.Battle), new Vector2(815, 160));
                case Model.Messages.MessageType.MailInvitation:
                    return new Vector2(815, 140);
                default:
                    return new Vector2(815, 60);
            }
        }

        /// <summary>
        /// Compares by position, so it depends on both lists sharing the newest-first order that
        /// SetItems sorts into. It returns false only when the counts match and every row's message
        /// hash equals the message at the same index.
        /// </summary>
        private bool NeedToUpdate(List<global::Model.Messages.Message> messages)
        {
            if (Items == null || Items.Count != messages.Count)
                return true;

            for (var i = 0; i < messages.Count; i++)
            {
                if (Items[i].Key.Message != null && Items[i].Key.Message.Value.Hash == messages[i].Hash)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// The first newMessagesCount messages after sorting are flagged new; with the default 0,
        /// none are.
        /// </summary>
        public void SetItems(List<global::Model.Messages.Message> messages, int newMessagesCount = 0)
        {
            var items = new List<JournalMessageItemContent>();

            // Null or empty input clears the list with an empty label and skips the calculator.
            if (messages == null || messages.Count == 0)
            {
                SetContent(items, string.Empty);
                return;
            }

            // Sorts the caller's list in place, newest first.
            messages.Sort((msg1, msg2) => msg2.Time.CompareTo(msg1.Time));

            if (!NeedToUpdate(messages))
                return;

            _sizeCalculator.Reset();

            // The newest message's type picks both the label ("Defence", "Attack" or "Mail") and
            // which branch builds the rows.
            var type = messages[0].Header.MessageType();

            var content = type == Model.Messages.MessageType.MailDefence
                ? "Defence"
                : type == Model.Messages.MessageType.MailAttack
                    ? "Attack"
                    : "Mail";

            // Mail branch: invites are added to items at once, and every other message is measured
            // and inserted at its own index.
            if (type != Model.Messages.MessageType.MailDefence && type != Model.Messages.MessageType.MailAttack)
            {
                var addedItems = 0;

                for (var i = 0; i < messages.Count; ++i)
                {
                    var msg = messages[i];

                    var isNew = i < newMessagesCount;

                    if (msg.Header.MessageType() == Model.Messages.MessageType.MailInvitation)
                    {
                        items.Add(new JournalMessageItemContent(msg, isNew, MessageItemSize(msg)));
                        addedItems++;
                    }
                    else
                    {
                        var item = i;

                        // addedItems counts the invites seen so far, so item - addedItems is the
                        // text row's rank among text rows. For example, in [invite, text, text]
                        // the text at index 1 has rank 0 and triggers a recalculation, as do ranks
                        // 8, 16 and so on, and the last message.
                        var resizeItem = (item - addedItems) % TempItemsNum == 0 || item == messages.Count - 1;

                        CalcItemSize(msg, isNew, item, resizeItem);
                    }
                }
            }
            else
            {
                // Battle branch: every message, text ones included, gets its fixed estimate from
                // MessageItemSize, and nothing is measured.
                items.AddRange(messages.Select((t, i) =>
                    new JournalMessageItemContent(t, i < newMessagesCount, MessageItemSize(t))));
            }

            // In the mail branch, text rows reach the list through AddItem in the calculator
            // callbacks, not through items.
            SetContent(items, content);
        }

        /// <summary>
        /// The measured copy keeps the body, hash, header and id, but its time is fixed at 100
        /// minutes before Share.City.Now. The row that gets inserted at pos still carries the
        /// original message with the measured size s.
        /// </summary>
        private void CalcItemSize(global::Model.Messages.Message msg, bool isNew, int pos, bool resizeItem = true)
        {
            var testMsg = new global::Model.Messages.Message
            {
                Body = msg.Body,
                Hash = msg.Hash,
                Header = msg.Header,
                Id = msg.Id,
                Time = Share.City.Now - System.TimeSpan.FromMinutes(100)
            };

            _sizeCalculator.CalcMessageItemSize(testMsg, s =>
            {
                AddItem(new JournalMessageItemContent(msg, isNew, s), pos);

                // With resizeItem false the row is inserted without a recalculation, leaving it to
                // a later row of the batch.
                if (resizeItem)
                    OnItemResized();
            });
        }

        /// <summary>
        /// Pops a recycled row of this view if one exists; otherwise it creates one instance from
        /// the view's prefab.
        /// </summary>
        private JournalMessageItem GetNewEntry<T>(SimpleStack<T> stack, MessageView view) where T : JournalMessageItem
        {
            return stack.Count <= 0 ? GetNewEntry(MessageViewPrefab(view), 1) : stack.Pop();
        }

        /// <summary>
        /// Uses the same type-to-view mapping as MessageItemSize, so each row is drawn from the
        /// stack of its own type.
        /// </summary>
        private JournalMessageItem GetNewEntry(global::Model.Messages.Message msg)
        {
            switch (msg.Header.MessageType())
            {
                case Model.Messages.MessageType.MailAttack:
                case Model.Messages.MessageType.MailDefence:
                    return GetNewEntry(_unusedBattleElements, MessageView.Battle);
                case Model.Messages.MessageType.MailInvitation:
                    return GetNewEntry(_unusedInviteElements, MessageView.ClanInvite);
                default:
                    return GetNewEntry(_unusedElements, MessageView.TextMessage);
            }
        }

        /// <summary>
        /// Deactivates the row whatever disable is, then pushes it onto the stack matching its
        /// concrete type. A row of any other type is only deactivated.
        /// </summary>
        protected override void HideEntry(JournalMessageItem item, bool disable = true)
        {
            if (item == null)
                return;

            item.GameObject.SetActive(false);

            if (item is Home.JournalBattlePanelElements)
                _unusedBattleElements.Push((Home.JournalBattlePanelElements) item);
            else if (item is Home.JournalClanInvitePanelElements)
                _unusedInviteElements.Push((Home.JournalClanInvitePanelElements) item);
            else if (item is Home.JournalMessagePanelElements)
                _unusedElements.Push((Home.JournalMessagePanelElements) item);
        }

        /// <summary>
        /// Lists the hidden rows in a fixed order: battle, then invite, then text.
        /// </summary>
        protected override IEnumerable<JournalMessageItem> HiddenEntries()
        {
            foreach (var item in _unusedBattleElements)
                yield return item;

            foreach (var item in _unusedInviteElements)
                yield return item;

            foreach (var item in _unusedElements)
                yield return item;
        }

        protected override void ClearUnusedItems()
        {
            ClearUnusedItems(_unusedBattleElements);
            ClearUnusedItems(_unusedInviteElements);
            ClearUnusedItems(_unusedElements);
        }

        /// <summary>
        /// Content without a message gets no row.
        /// </summary>
        protected override JournalMessageItem GetNewEntry(JournalMessageItemContent content)
        {
            return content.Message == null ? null : GetNewEntry(content.Message.Value);
        }

        /// <summary>
        /// Only the first row whose message id matches is changed, and an unknown id changes
        /// nothing. Fixed-size types are replaced in place and flagged new. A text message is
        /// removed and measured again, then reinserted at the same index with a recalculation.
        /// </summary>
        public void OnItemChanged(long msgId, global::Model.Messages.Message newMsg)
        {
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].Key.Message == null || Items[i].Key.Message.Value.Id != msgId)
                    continue;

                switch (newMsg.Header.MessageType())
                {
                    case Model.Messages.MessageType.MailAttack:
                    case Model.Messages.MessageType.MailDefence:
                    case Model.Messages.MessageType.MailInvitation:
                        ItemChanged(i, new JournalMessageItemContent(newMsg, true, MessageItemSize(newMsg)));
                        break;
                    default:
                        RemoveItem(i);
                        CalcItemSize(newMsg, true, i);
                        break;
                }

                break;
            }
        }

        /// <summary>
        /// Removes only the first matching row, then schedules a height recalculation; an unknown
        /// id does nothing.
        /// </summary>
        public void OnDeleteItem(long msgId)
        {
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].Key.Message == null || Items[i].Key.Message.Value.Id != msgId)
                    continue;

                RemoveItem(i);
                OnItemResized();
                break;
            }
        }

        /// <summary>
        /// Fixed-size types go through AddItem's default position. A text message is measured and
        /// inserted at index 0, the top of the newest-first list.
        /// </summary>
        public void OnNewMessage(global::Model.Messages.Message msg)
        {
            switch (msg.Header.MessageType())
            {
                case Model.Messages.MessageType.MailAttack:
                case Model.Messages.MessageType.MailDefence:
                case Model.Messages.MessageType.MailInvitation:
                    AddItem(new JournalMessageItemContent(msg, true, MessageItemSize(msg)));
                    break;
                default:
                    CalcItemSize(msg, true, 0);
                    break;
            }
        }

        /// <summary>
        /// Nothing is scheduled while the object is inactive in the hierarchy, so heights are left
        /// as they are until a later recalculation.
        /// </summary>
        private void OnItemResized()
        {
            if (gameObject.activeInHierarchy)
                StartCoroutine(ResizeHandler());
        }

        /// <summary>
        /// Waits for the end of the current frame, then recalculates every row height once.
        /// </summary>
        private IEnumerator<WaitForEndOfFrame> ResizeHandler()
        {
            yield return new WaitForEndOfFrame();

            RecalcHeights();
        }
    }
}
