/*
 * Runs the journal screen, which shows the defence, attack or mail messages of one tab at a time
 * through the layer's scroll optimizer. Each tab has a local list that is copied from its client
 * message collection and sorted by time. While a tab is shown, handlers on that collection's New,
 * Changed and Removed events keep the list and the scroll view in step. Show unsubscribes the
 * previous tab before subscribing the new one, because the three handler fields hold only one set
 * of delegates. Entering the scene stack opens the Defence tab, and leaving it clears every list
 * and unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using BelriNex.Client.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Messages;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using Message = Model.Messages.Message;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class JournalScene : SceneBase
    {
        public JournalScene() :
            base("Journal", BackingSceneMode.Transparent)
        {
            // Show is handed to the layer as its tab callback, so tab switching reaches this class
            // through the layer.
            _journal = InstantiateLayer<JournalLayer>(Share.UiLayerManager);
            _journal.Init(Show);
            _journal.ScrollOptimizer.Init();
        }

        public static MessageType[] JournalMailTypes = new[]
        {
            MessageType.MailClan, MessageType.MailInvitation, MessageType.MailYouDismissed
        };

        /// <summary>
        /// Only Defence and Mail map to a MessageList, so the Attack tab gets no unread count and
        /// nothing is marked read for it.
        /// </summary>
        private static readonly Dictionary<JournalTabs, MessageList> Tab2MessageList = new Dictionary<JournalTabs, MessageList>
        {
            {JournalTabs.Defence, MessageList.Defence},
            {JournalTabs.Mail, MessageList.Mail}
        };

        /// <summary>
        /// Localization keys for the text shown when a tab has no messages; Show indexes this with
        /// the tab it opens, so every shown tab needs an entry.
        /// </summary>
        private static readonly Dictionary<JournalTabs, string> Empties = new Dictionary<JournalTabs, string>
            {
                {JournalTabs.Defence, "Journal.Defence.Empty"},
                {JournalTabs.Attack, "Journal.Attack.Empty"},
                {JournalTabs.Mail, "Journal.Mail.Empty"},
            };

        /// <summary>
        /// JournalTabs.None means no tab is subscribed, and Hide ignores it.
        /// </summary>
        private JournalTabs _activeTab;
        private readonly List<Message> _defenceMessages = new List<Message>();
        private readonly List<Message> _attackMessages = new List<Message>();
        private readonly List<Message> _mailMessages = new List<Message>();
        /// <summary>
        /// These are the handlers currently subscribed to the shown tab's collection. They are kept
        /// so Hide can remove the same delegate instances that InitTab added.
        /// </summary>
        private System.Action<IEnumerable<Message>> _onNewMessage;
        private System.Action<long> _onChangedMessage;
        private System.Action<IEnumerable<long>> _onRemoveMessage;
        private readonly JournalLayer _journal;

        /// <summary>
        /// Returns the local list behind a tab; None or any other value gives null.
        /// </summary>
        private List<Message> GetMessagesList(JournalTabs tab)
        {
            switch (tab)
            {
                case JournalTabs.Defence:
                    return _defenceMessages;
                case JournalTabs.Attack:
                    return _attackMessages;
                case JournalTabs.Mail:
                    return _mailMessages;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the client's live collection for a tab, which is both the source the local list
        /// copies and the object whose events are subscribed.
        /// </summary>
        private Messages GetMessages(JournalTabs tab)
        {
            switch (tab)
            {
                case JournalTabs.Defence:
                    return Share.Client.Mail.Defences;
                case JournalTabs.Attack:
                    return Share.Client.Mail.Attacks;
                case JournalTabs.Mail:
                    return Share.Client.Mail.Generic;
                default:
                    return null;
            }
        }

        private void InitTab(JournalTabs tab)
        {
            var messages = GetMessages(tab);
            var list = GetMessagesList(tab);
            // Clearing before copying means that showing a tab again rebuilds its list from the
            // collection instead of appending duplicates.
            list.Clear();
            list.AddRange(messages);
            // The list is sorted oldest first by Time, and OnNewMessage later appends new messages
            // at the end.
            list.Sort((msg1, msg2) => msg1.Time.CompareTo(msg2.Time));

            // Each lambda captures the tab, and the Changed one also captures the collection, so
            // the handlers know which list to update.
            _onNewMessage = msgs => OnNewMessage(tab, msgs);
            _onChangedMessage = message => OnMessageChanged(tab, message, messages);
            _onRemoveMessage = msgs => OnMessageRemoved(tab, msgs);
            messages.New += _onNewMessage;
            messages.Changed += _onChangedMessage;
            messages.Removed += _onRemoveMessage;
        }


        /// <summary>
        /// Replaces the stored copy of a changed message with the collection's current value. The
        /// message is looked up by id in both places, because its position in the collection and in
        /// the local list can differ. Both positions go to the scroll optimizer, and only when the
        /// tab is on screen.
        /// </summary>
        private void OnMessageChanged(JournalTabs tab, long messageId, Messages messages)
        {
            var index = messages.IndexOf(messageId);

            if (index >= 0)
            {
                var message = messages[index];
                var list = GetMessagesList(tab);
                var listIndex = 0;
                var found = false;

                // A linear scan by id; listIndex ends at the match, or at Count when the id is
                // absent.
                for (; listIndex != list.Count; listIndex++)
                {
                    if (list[listIndex].Id != messageId)
                        continue;

                    list[listIndex] = message;
                    found = true;
                    break;
                }

                if (!found)
                {
                    Debug.LogErrorFormat("Changed message not found in tab: {0}", tab);
                }
                else if (_journal.GetActiveTab()==tab)
                {
                    _journal.ScrollOptimizer.OnItemChanged(index, listIndex);
                }
            }
            else
            {
                Debug.LogWarningFormat("Changed message not found: {0}", messageId);
            }
        }

        /// <summary>
        /// Removes each id from the tab's list and, when the tab is shown, passes the removed row's
        /// index to the scroll optimizer. Only the first entry with a given id is removed.
        /// </summary>
        private void OnMessageRemoved(JournalTabs tab, IEnumerable<long> messageIds)
        {
            var list = GetMessagesList(tab);
            foreach (var messageId in messageIds)
            {
                var found = false;

                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].Id != messageId)
                        continue;

                    list.RemoveAt(i);
                    if (tab == _journal.GetActiveTab())
                        _journal.ScrollOptimizer.OnDeleteItem(i);

                    found = true;
                    break;
                }

                if (!found)
                {
                    Debug.LogWarningFormat("Removed message not found: {0}", messageId);
                }
            }
        }

        /// <summary>
        /// Appends new messages to the tab's list. For the shown tab, the collection is also marked
        /// read and the scroll optimizer is told of each arrival.
        /// </summary>
        private void OnNewMessage(JournalTabs changedTab, IEnumerable<Message> msgs)
        {
            foreach (var m in msgs)
            {
                GetMessagesList(changedTab).Add(m);

                if (_journal.GetActiveTab() != changedTab)
                    return;

                var messages = Tab2Messages(changedTab);
                if (messages != null)
                    messages.MarkRead();

                _journal.ScrollOptimizer.OnNewMessage();
            }

            _journal.ScrollOptimizer.OnNewItems(forceScrollToTop: false);
        }

        /// <summary>
        /// Switches tabs: it unsubscribes the old tab, reloads and subscribes the new one, then
        /// hands the list and the unread count to the scroll optimizer. The unread count is read
        /// before MarkRead is called, and for Attack it stays 0.
        /// </summary>
        private void Show(JournalTabs tab)
        {
            if (_activeTab != JournalTabs.None)
            {
                Hide(_activeTab);
            }

            InitTab(tab);

            _activeTab = tab;

            var unreadCount = 0;
            var messages = Tab2Messages(tab);

            if (messages != null)
            {
                unreadCount = messages.Unread;
                messages.MarkRead();
            }

            var list = GetMessagesList(tab);
            _journal.ScrollOptimizer.SetItems(list, unreadCount);


            // The empty-state text is shown only when the list has no messages, using the tab's
            // key from Empties.
            var isEmpty = !list.Any();
            _journal.NoMessagesText.gameObject.SetActive(isEmpty);
            if (isEmpty)
            {
                _journal.NoMessagesText.text = LangUtils.Lang(Empties[tab]);
            }
        }

        /// <summary>
        /// Removes the handlers from the tab's collection; it must be given the same tab that
        /// InitTab subscribed.
        /// </summary>
        private void Hide(JournalTabs tab)
        {
            if (tab == JournalTabs.None)
                return;

            var messages = GetMessages(tab);
            messages.New -= _onNewMessage;
            messages.Changed -= _onChangedMessage;
            messages.Removed -= _onRemoveMessage;
        }

        private static Messages Tab2Messages(JournalTabs tab)
        {
            MessageList messageList;
            return Tab2MessageList.TryGetValue(tab, out messageList) ? Share.Client.Messages(messageList) : null;
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            return null;
        }

        /// <summary>
        /// Resets the toggles to Defence so they match the tab that Show opens.
        /// </summary>
        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            _journal.AttackButton.isOn = false;
            _journal.MailButton.isOn = false;
            _journal.DefenceButton.isOn = true;
            Show(JournalTabs.Defence);
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            _journal.AttackButton.isOn = false;
            _journal.MailButton.isOn = false;
            _journal.DefenceButton.isOn = true;

            // The lists are cleared and the scroll view emptied before unsubscribing. _activeTab
            // becomes None so the next Show does not call Hide on a tab that is already
            // unsubscribed.
            _defenceMessages.Clear();
            _attackMessages.Clear();
            _mailMessages.Clear();

            _journal.ScrollOptimizer.SetItems(null);
            Hide(_activeTab);
            _activeTab = JournalTabs.None;
        }
    }
}
