/*
 * Drives the home screen's chat panel, which has a global tab and a clan tab sharing one input
 * field. Init must run first: it fetches the chat and clan services, sets up input limits and
 * filtering, binds each message collection to its own scroll optimizer, and starts the mute check.
 * Subscribe and Unsubscribe attach and detach the live feeds in matching pairs, guarded by
 * _subscribed. New, changed and removed messages are forwarded to the matching optimizer. Toggle
 * handlers keep _activeTab in step with the visible tab, and that tab decides where
 * OnSendMessageClick sends the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Net;
using Common.Nexus;
using BelriNex.Client.Net;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ChatLayer : UiLayerBase, IUserLabel
    {
        public GameObject GlobalChat;
        public GameObject ClanChat;
        public RectTransform ChatWindow;

        public Toggle Opener;
        public Image OpenerArrow;

        public RectTransform ClanMessagesContent;
        public RectTransform GlobalMessagesContent;

        public TMP_InputField InputField;

        public GameObject ClanLabel;
        public Toggle ChatTabToggle;
        public Toggle AllianceTabToggle;
        public Image ClanIcon;
        public TextMeshProUGUI ClanName;

        public GameObject MutedPanel;
        public GameObject NoClanPanel;
        public GameObject NewMessageBlock;
        public CountDownTimerScript MutedTime;

        ChatService _chatService;
        ClanService _clanService;
        ChatMessagesScrollOptimizer _globalChatOptimizer;
        ChatMessagesScrollOptimizer _clanChatOptimizer;
        Messages _clanMessages;
        Messages _globalMessages;
        /// <summary>
        /// Set when the chat should pick its default tab on the next open; it starts true and is
        /// set again when the clan changes while the window is closed.
        /// </summary>
        bool _firstOpening = true;

        bool _subscribed;

        enum Tab
        {
            None,
            GlobalChat,
            ClanChat
        }
            
        /// <summary>
        /// Tab.None while the window is closed, so a send in that state posts nothing.
        /// </summary>
        Tab _activeTab;
        /// <summary>
        /// The clan that was last passed to UserLabelUpdater; it is handed back on the next
        /// registration.
        /// </summary>
        ObjectId _clanRequest;

        #region Interface IUserLabel

        void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            if (info != null)
            {
                ClanName.text = info.Name;
                ClanIcon.gameObject.SetActive(true);
                ClanIconHelper.SetImage(ClanIcon, info.Icon);
            }
            else
            {
                ClanName.text = string.Empty;
                ClanIcon.gameObject.SetActive(false);

            }
        }

        #endregion

        protected override bool HaveCloseAnimation { get { return false; } }

        public bool Muted
        {
            // Compared against the city clock, so muting ends exactly when Now passes MuteEnd.
            get { return Share.User.Chat.MuteEnd > Share.City.Now; }
        }

        public ChatLayer Init()
        {
            _chatService = Share.Client.Chat;
            _clanService = Share.Client.Clan;


            SetClanLabel();

            // Hides the native text strip above the on-screen keyboard, both globally and for this
            // field.
            TouchScreenKeyboard.hideInput = true;
            InputField.shouldHideMobileInput = true;

            InputField.characterLimit = _chatService.MaxMessageLen;
            InputField.onValidateInput = ValidateInput;
            // A limit of zero means the service has no chat options yet, so typing is blocked
            // until ChatOptions supplies a real limit and clears read-only.
            if (_chatService.MaxMessageLen == 0)
            {
                InputField.readOnly = true;
            }
            _chatService.Options += ChatOptions;

            _globalChatOptimizer = GlobalMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
            _clanChatOptimizer = ClanMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
            
            // Optimizers get no items here; Subscribe hands them their collections.
            _globalMessages = _chatService.Messages;
			_globalChatOptimizer.Init(null, GlobalMessagesContent, false);
            _clanMessages = _clanService.Chat;
            _clanChatOptimizer.Init(null, ClanMessagesContent, true);

            // Sets the initial muted view and either schedules a recheck or starts listening for a
            // mute.
            CheckMuted();

            return this;
        }

        char ValidateInput(string text, int charindex, char addedchar)
        {
            // Returning '\0' makes the input field drop the typed character, so only characters
            // passing ShareUtils.CheckChar get in.
            return ShareUtils.CheckChar(addedchar) ? addedchar : '\0';
        }

        void ChatOptions()
        {
            InputField.characterLimit = _chatService.MaxMessageLen;
            InputField.readOnly = false;
        }

        #region Subscription

        public void Subscribe()
        {
            // Each handler may be attached only once; a second call only logs a warning, so
            // Unsubscribe never removes a handler twice.
            if (_subscribed)
            {
                Debug.LogWarning("already subscribed");
                return;
            }
            _subscribed = true;
            Share.Client.Chat.IgnoreUser += Ignored;
            _globalChatOptimizer.SetItems(_globalMessages);
            _clanChatOptimizer.SetItems(_clanMessages);
            _clanService.Chat.Changed += ClanMessageChanged;
            // The optimizer's own method is the handler, and Unsubscribe must remove this same
            // delegate.
            _clanService.Chat.Removed += _clanChatOptimizer.OnMessageRemoved;
            _globalMessages.New += GlobalChatNewMessage;
            _clanService.Chat.New += ClanChatNewMessage;
            _clanService.ClanChanged += ClanChanged;
        }

        void Ignored(ObjectId id)
        {
			_globalChatOptimizer.Ignore(id);
			_clanChatOptimizer.Ignore(id);
		}

        public void Unsubscribe()
        {
            if (!_subscribed)
            {
                Debug.LogWarning("not subscribed");
                return;
            }
            _subscribed = false;
            Share.Client.Chat.IgnoreUser -= Ignored;
            // Clearing the items leaves the optimizers holding no collection while detached.
            _globalChatOptimizer.SetItems(null);
            _clanChatOptimizer.SetItems(null);
            _clanService.Chat.Changed -= ClanMessageChanged;
            _clanService.Chat.Removed -= _clanChatOptimizer.OnMessageRemoved;
            _globalMessages.New -= GlobalChatNewMessage;
            _clanService.Chat.New -= ClanChatNewMessage;
            _clanService.ClanChanged -= ClanChanged;
        }

        void ClanChanged()
        {
            // An open window re-picks its tab now; a closed one defers that to the next opening
            // through _firstOpening.
            if (Opener.isOn)
            {
                InitTabsState();
            }
            else
            {
                _firstOpening = true;
            }
            
            SetClanLabel();
        }

        #endregion

        /// <summary>
        /// Toggles between the muted panel and the global feed. While muted, it reschedules itself
        /// for two seconds after MuteEnd and shows a countdown. When not muted, it waits for a
        /// Muted event. OnMuted removes its handler before calling back in, so at most one handler
        /// from this path is attached.
        /// </summary>
        void CheckMuted()
        {
            var muted = Muted;
            MutedPanel.SetActive(muted);
            GlobalMessagesContent.gameObject.SetActive(!muted);

            if (muted)
            {
                Share.ClientContext.Enqueue(CheckMuted, Share.User.Chat.MuteEnd - Share.City.Now + TimeSpan.FromSeconds(2));
                MutedTime.Set(Share.City.Now, Share.User.Chat.MuteEnd);
            }
            else
            {
                Share.Client.Chat.Muted += OnMuted;
            }
        }

        void OnMuted(ObjectId victim, DateTime muteEnd, ObjectId actor)
        {
            // Mutes of other users are ignored, and the handler stays attached for the next event.
            if (victim != Share.Client.Auth.User)
            {
                return;
            }
            Share.Client.Chat.Muted -= OnMuted;
            CheckMuted();
        }

        void ClanMessageChanged(long id)
        {
            _clanChatOptimizer.OnMessageChanged(_clanService.Chat, id);
        }

        void GlobalChatNewMessage(IEnumerable<global::Model.Messages.Message> messages)
        {
            ChatNewMessages(messages, _globalChatOptimizer, false);
        }

        void ClanChatNewMessage(IEnumerable<global::Model.Messages.Message> messages)
        {
            ChatNewMessages(messages, _clanChatOptimizer, true);
            // Clan messages count as read right away when the clan tab is showing, or when the
            // user has no clan.
            if (_activeTab == Tab.ClanChat || Share.User.Clan == ObjectId.None)
            {
                Share.Client.Clan.Chat.MarkRead();
            }
        }

        /// <summary>
        /// The optimizer's Items already holds the new messages, so each one's index there is its
        /// insertion point. Messages are sorted by time first. With more than 10, the whole list is
        /// handed back through SetItems instead of being inserted one by one. Otherwise every
        /// message but the last is reported as an insertion. The last one, matched by Id, goes
        /// through OnNewItems, with a flag for whether the current user sent it. A message missing
        /// from Items is only logged.
        /// </summary>
        void ChatNewMessages(IEnumerable<global::Model.Messages.Message> messages, ChatMessagesScrollOptimizer optimizer, bool clan)
        {
            var newMessages = messages.ToList();
            newMessages.Sort((m1, m2) => m1.Time.CompareTo(m2.Time));

            var items = optimizer.Items;
            if (newMessages.Count > 10)
            {
                optimizer.SetItems(items);
            }
            else
            {
                foreach (var m in newMessages)
                {
                    var insPos = items.IndexOf(m);
                    if (insPos == -1)
                    {
                        Debug.LogErrorFormat("Invalid new message: {0}: {1}", m, Output.Enumerable(items));
                    }
                    else
                    {
                        if (m.Id == newMessages[newMessages.Count - 1].Id)
                        {
                            optimizer.OnNewItems(m.Header.From == Share.Client.User.Id);
                        }
                        else
                        {
                            optimizer.OnItemInserted(insPos);
                        }
                    }
                }
            }
        }

        public void OnOpenerValueChanged(bool value)
        {
            ChatWindow.gameObject.SetActive(value);

            // The width is scaled by lossyScale.y to turn it into world units. It is negated on
            // close, so an open followed by a close moves the layer back to where it started.
            var chatWindowWidth = ChatWindow.GetWidth() * ChatWindow.lossyScale.y;
            chatWindowWidth = value ? chatWindowWidth : -chatWindowWidth;

            var openerRectTransform = this.RectTransform();
            openerRectTransform.position += new Vector3(chatWindowWidth, 0, 0);

            if (value)
            {
                if (this._firstOpening)
                {
                    this._firstOpening = false;
                    this.InitTabsState();
                }

                // The tab is read from whichever chat object is active, which InitTabsState or the
                // tab toggles have already set.
                this._activeTab = this.GlobalChat.gameObject.activeSelf ? Tab.GlobalChat : Tab.ClanChat;
                if (_activeTab == Tab.ClanChat)
                {
                    Share.Client.Clan.Chat.MarkRead();
                }
            }
            else
            {
                this._activeTab = Tab.None;
            }

            this.OpenerArrow.transform.Rotate(0, 180, 0);
        }

        public void OnEndEdit()
        {
            OnSendMessageClick();
        }

        public void OnSendMessageClick()
        {
            if (InputField.text.Length == 0)
            {
                return;
            }

            // With Tab.None neither service is called, but the text is still cleared below.
            switch (_activeTab)
            {
                case Tab.ClanChat:
                    _clanService.ChatMessage(InputField.text);
                    break;
                case Tab.GlobalChat:
                    _chatService.Message(InputField.text);
                    break;
            }

            InputField.text = string.Empty;

            // On desktop the field is refocused, so the user can type the next message without
            // clicking.
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                InputField.ActivateInputField();
            }
        }

        public void OnClansButton()
        {
            Share.PrimaryScenes.ShowSearchClan();
        }

        public void OnGlobalChatTabValueChanged(bool value)
        {
            global::Unity.Utils.Utils.ChangeTabView(ChatTabToggle, value);
            GlobalChat.SetActive(value);
            if (value)
            {
                this._activeTab = Tab.GlobalChat;
                NewMessageBlock.SetActive(true);
            }
        }

        public void OnClanChatTabValueChanged(bool value)
        {
            // An empty clan id means no clan. In that case the clan label can open, but the
            // message list and the new-message block stay hidden.
            var clanCondition = !Share.User.Clan.Empty;

            ClanLabel.SetActive(value);
            ClanMessagesContent.gameObject.SetActive(value && clanCondition);
            global::Unity.Utils.Utils.ChangeTabView(AllianceTabToggle, value);
            ClanChat.SetActive(value);
            if (value)
            {
                this._activeTab = Tab.ClanChat;
                Share.Client.Clan.Chat.MarkRead();
                NewMessageBlock.SetActive(clanCondition);
            }
        }

        public void OnInactiveClanChatButton()
        {
            MessageBoxLayer.Warning(LangUtils.Lang("ChatLayer.NotInClan"), true);
        }

        #region ClanTab

        void SetClanLabel()
        {
            var clanCondition = !Share.User.Clan.Empty;
            if (!clanCondition)
            {
                ((IUserLabel)this).ShowInfo(default(UserInfo), null);
            }

            // The previous request goes along with the new clan id, then it is replaced, so the
            // next call passes this clan as the old one.
            UserLabelUpdater.Instance.RegisterClan(Share.User.Clan, this, _clanRequest);
            _clanRequest = Share.User.Clan;
        }

        #endregion

        #region Tabs

        void InitTabsState()
        {
            var clanCondition = !Share.User.Clan.Empty;

            // Clan members start on the clan tab. Others start on the global tab with NoClanPanel
            // showing. Each toggle is set before its handler is called directly, so the views
            // match the toggles.
            if (clanCondition)
            {
                ChatTabToggle.isOn = false;
                OnGlobalChatTabValueChanged(false);

                AllianceTabToggle.isOn = true;
                OnClanChatTabValueChanged(true);
                
                NoClanPanel.SetActive(false);
                ClanMessagesContent.gameObject.SetActive(true);
            }
            else
            {
                ChatTabToggle.isOn = true;
                OnGlobalChatTabValueChanged(true);

                AllianceTabToggle.isOn = false;
                OnClanChatTabValueChanged(false);

                NoClanPanel.SetActive(true);
                ClanMessagesContent.gameObject.SetActive(false);
            }

            NewMessageBlock.SetActive(true);
        }

        #endregion

        public void Attach(SceneBase scene)
        {
            // Re-attaching to the same scene does nothing. Otherwise the layer leaves its old
            // scene, if any, and registers with the new one.
            if (Scene != scene)
            {
                if (Scene != null)
                {
                    Scene.UnregisterLayer(this);
                }

                if (scene != null)
                {
                    scene.RegisterLayer(this);
                }
            }
        }
    }
}
