/*
 * Renders one chat row from a Message. Fill resets every optional block, then sets text, colour,
 * buttons and donation progress by the header's message type. If the sender is ignored and the
 * type is removable, it then hides the row. The button handlers read the stored message to start a
 * replay, open troop donation for a help request, or answer a join request through the clan
 * client. When a named user's info is not loaded yet, the row registers with UserLabelUpdater and
 * is refilled through ShowInfo once that info arrives. Clan must be set before Fill, because it
 * chooses between the clan info block and the rank block.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Messages;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class ChatMessage : MonoBehaviour, IFillableMessageView, IUserLabel
    {
        public UserLabelScript UserLabelScript;
        public GameObject ClanInfoBlock;
        public GameObject ClanRankBlock;
        public GameObject NoclanSpace;
        public TimeAgoScript TimeAgoScript;

        public TextMeshProUGUI MessageText;
        public GameObject ButtonPanel;
        public GameObject UnitIcon;

        public Button Button;
        public TextMeshProUGUI ButtonText;
        public TextMeshProUGUI TroopsDonated;
        public Slider DonateProgress;

        public GameObject JoinRequestButtons;

        /// <summary>
        /// Null when the row shows only a plain text line with no header; Id reads .Value and so
        /// needs a message to be set.
        /// </summary>
        private Message? _message;
        /// <summary>
        /// User id this row has registered with UserLabelUpdater for a name still loading. Fill
        /// resets it to None, and GetVictimName passes the previous value as the registration to
        /// drop.
        /// </summary>
        private ObjectId _victimId;
        /// <summary>
        /// True when the row sits in the clan chat; the scroll optimizer sets it before each Fill.
        /// </summary>
        public bool Clan;

        public long Id { get { return _message.Value.Id; } }

        /// <summary>
        /// Returns None for a row without a message, so an ignore check by sender never matches it.
        /// </summary>
        public ObjectId Sender { get { return _message.HasValue ? _message.Value.Header.From : ObjectId.None; } }

        /// <summary>
        /// Player-authored kinds of row that vanish when their sender is ignored; join, leave,
        /// dismiss and rank notices stay visible.
        /// </summary>
        public static bool RemoveIfIgnore(MessageType type)
        {
            return type == MessageType.ClanChatReplay ||
                   type == MessageType.ClanChatMessage ||
                   type == MessageType.ChatMessage ||
                   type == MessageType.ClanChatHelpRequest;
        }

        /// <summary>
        /// The message text is used only when m is null; ShowInfo refills with the stored message
        /// and passes null here.
        /// </summary>
        public void Fill(Message? m, string message)
        {
            _message = m;
            _victimId = ObjectId.None;
            if (!_message.HasValue)
            {
                UserLabelScript.SetUser(ObjectId.None);
                // A row without a message has no header time, so it is stamped with the current
                // local time.
                TimeAgoScript.SetTime(System.DateTime.Now);
                MessageText.text = message;
                return;
            }
            var from = _message.Value.Header.From;
            // Marks rows sent by the local user: their name is drawn green and they get no Donate
            // button on their own help request.
            bool my = from == Share.User.Id;
            // Every non-null message body must be a ClanMessageBody. Any other body type throws
            // here, before the type switch; a chat message from a player without a clan has none.
            var clanId = _message.Value.Body != null ? ((ClanMessageBody)_message.Value.Body).Clan : ObjectId.None;
            // The sender's clan is shown only outside the clan chat and only when a valid clan
            // came with the body; inside the clan chat the rank block takes its place.
            ClanInfoBlock.SetActive(!Clan && clanId.Valid);
            ClanRankBlock.SetActive(Clan);
            UserLabelScript.Username.color = (my ?Share.PrefabLinks.GetFonts().ChatUserNameGreen : Share.PrefabLinks.GetFonts().ChatUserName).GetComponent<TextMeshProUGUI>().color;
            UserLabelScript.SetUser(from, clanId, true);
            TimeAgoScript.SetTime(_message.Value.Time);
            // Panels are pooled and reused, so every optional element is cleared before the type
            // switch, or the previous message's buttons and progress would stay visible.
            ButtonText.text = string.Empty;
            TroopsDonated.text = string.Empty;
            JoinRequestButtons.SetActive(false);
            DonateProgress.gameObject.SetActive(false);
            ButtonPanel.SetActive(false);
            UnitIcon.SetActive(false);
            var type = _message.Value.Header.MessageType();
            // The ignore state is read before the switch but applied only after it, so a hidden
            // row is still fully filled if it is shown again later.
            var ignore = Share.Client.Chat.Ignored(from);
            switch (type)
            {
                case MessageType.ClanChatLeave:
                {
                    MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.Leave");
                    RedText();
                    break;
                }
                case MessageType.ClanChatJoin:
                {
                    var body = _message.Value.Body as ClanMessageBodyWithWho;
                    // The JoinWho text naming Who is used only when the body names a valid user
                    // other than the sender; otherwise the plain join text is shown.
                    if (body != null && body.Who.Valid && body.Who != from)
                    {
                        MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinWho", GetVictimName(body.Who));
                    }
                    else
                    {
                        MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.Join");
                    }
                    GreenText();
                    break;
                }
                case MessageType.ClanChatReplay:
                {
                    var replay = (ReplayMessageBody)_message.Value.Body;
                    // A replay can be watched only when its logic and config signs fit the current
                    // city config; otherwise the button shows the old-replay text and is disabled.
                    if (BattleSummaryUtils.ReplayAvailable(replay.Logic, replay.ConfigSigns, Share.ConfigCity.Signs))
                    {
                        ButtonText.text = global::Unity.Localization.LangUtils.Lang("ChatLayer.Watch");
                        Button.interactable = true;
                    }
                    else
                    {
                        ButtonText.text = global::Unity.Localization.LangUtils.Lang("ChatLayer.ReplayOld");
                        Button.interactable = false;
                    }
                    Button.gameObject.SetActive(true);
                    MessageText.text = _message.Value.Header.Text.Trim();
                    NormalText();
                    ButtonPanel.SetActive(true);
                    break;
                }
                case MessageType.ClanChatHelpRequest:
                {
                    var hr = (RequestHelpMessageBody)_message.Value.Body;
                    var msg = _message.Value.Header.Text.Trim();

                    if (msg.Length == 0)
                    {
                        msg = global::Unity.Localization.LangUtils.Lang("ClanChat.HelpRequest");
                    }
                    MessageText.text = msg;
                    NormalText();
                    UnitIcon.SetActive(true);
                    // Example: Used 3 and Total 5 give a bar at 0.6 and the label "3/5".
                    DonateProgress.value = (float)hr.Used / hr.Total;
                    DonateProgress.gameObject.SetActive(true);
                    TroopsDonated.text = $"{hr.Used}/{hr.Total}";
                    ButtonText.text = global::Unity.Localization.LangUtils.Lang("ChatLayer.Donate");
                    // Donate shows only while the request still has room and the request is not
                    // the local user's own.
                    Button.gameObject.SetActive(hr.Used < hr.Total && !my);
                    Button.interactable = true;
                    ButtonPanel.SetActive(true);
                    break;
                }
                case MessageType.ClanChatMessage:
                case MessageType.ChatMessage:
                {
                    MessageText.text = _message.Value.Header.Text;
                    NormalText();
                    break;
                }
                case MessageType.ClanChatDismiss:
                {
                    var body = _message.Value.Body as ClanMessageBodyWithWho;
                    var who = body == null ? string.Empty : GetVictimName(body.Who);
                    RedText();
                    MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.Dismiss", who);
                    break;
                }
                case MessageType.ClanChatRankChanged:
                {
                    var body = (ChangeRankMessageBody)_message.Value.Body;
                    // Looks up the rank's localized name by its enum name ("G" format) in the
                    // ClanRank table, falling back to an empty string.
                    var rank = global::Unity.Localization.Lang.Instance.GetOrDefault("ClanRank", body.Rank.ToString("G"), string.Empty);
                    var who = GetVictimName(body.Who);
                    MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.RankChanged", who, rank);
                    // Compares the enum values numerically: a higher new rank than the old one is
                    // coloured red, anything else green.
                    if (body.Rank > body.OldRank)
                    {
                        RedText();
                    }
                    else
                    {
                        GreenText();
                    }
                    break;
                }
                case MessageType.ClanChatJoinRequest:
                {
                    var body = _message.Value.Body as ClanMessageBodyWithWho;
                    // A valid who exists only when the body names someone other than the sender,
                    // and that case shows the rejected text. Otherwise the request is pending, and
                    // the accept and reject buttons appear for ranks allowed to invite.
                    var who = body != null && (body.Who != from) ? body.Who : ObjectId.None;
                    GreenText();
                    if (!who.Valid)
                    {
                        MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest");
                        if (ClanPermissions.CanInvite(Share.User.ClanRank))
                        {
                            JoinRequestButtons.SetActive(true);
                        }
                    }
                    else
                    {
                        MessageText.text = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.Rejected", GetVictimName(who));
                    }
                    break;
                }
            }
            if (ignore)
            {
                CheckIgnore();
            }
        }
        /// <summary>
        /// Hides the GameObject rather than removing the row; the scroll optimizer's Ignore also
        /// calls this.
        /// </summary>
        public void CheckIgnore()
        {
            if (!_message.HasValue)
            {
                return;
            }
            if (RemoveIfIgnore(_message.Value.Header.MessageType()))
            {
                gameObject.SetActive(false);
            }
        }

        private void RedText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessageRed.GetComponent<TextMeshProUGUI>().color;
        }

        private void GreenText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessageGreen.GetComponent<TextMeshProUGUI>().color;
        }

        private void NormalText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessage.GetComponent<TextMeshProUGUI>().color;
        }

        /// <summary>
        /// Acts by body type: a replay body opens the battle scene in replay mode, a help-request
        /// body opens troop selection, and any other body does nothing.
        /// </summary>
        public void OnButtonClick()
        {
            if (!_message.HasValue)
            {
                return;
            }
            var replayBody = _message.Value.Body as ReplayMessageBody;
            if (replayBody != null)
            {
                Share.PrimaryScenes.ShowBattleScene().Replay(replayBody.Battle);
                return;
            }
            var helpRequest = _message.Value.Body as RequestHelpMessageBody;
            if (helpRequest != null)
            {
                var msg = _message.Value;
                // Passes the remaining room Total minus Used, e.g. 5 − 3 = 2 troops still
                // accepted.
                Share.PrimaryScenes.ShowChooseTroopsForHelp(msg.Header.Text, msg.Header.From, _message.Value.Id, helpRequest.Total - helpRequest.Used);
                return;
            }
        }

        /// <summary>
        /// The message id also serves as the join request's id; the reply goes to
        /// JoinRequestReplyHandler.
        /// </summary>
        public void OnAcceptButtonClick()
        {
            if (!_message.HasValue)
            {
                return;
            }
            Share.Client.Clan.AnswerJoin(_message.Value.Id, true, JoinRequestReplyHandler);
        }

        public void OnRejectButtonClick()
        {
            if (!_message.HasValue)
            {
                return;
            }
            Share.Client.Clan.AnswerJoin(_message.Value.Id, false, JoinRequestReplyHandler);

        }

        /// <summary>
        /// Returns the loaded user's name, or the id's string when the name is empty. If the info
        /// is not loaded yet, it returns empty, registers this row for an update in place of its
        /// previous registration, and ShowInfo refills the row later.
        /// </summary>
        private string GetVictimName(ObjectId victimId)
        {
            UserInfo victimInfo = Share.Client.Info.User.Get(victimId, true);
            if (victimInfo.Valid())
            {
                return victimInfo.Name != string.Empty ? victimInfo.Name : victimId.ToString();
            }
            ObjectId removeId = _victimId;
            _victimId = victimId;
            UserLabelUpdater.Instance.Register(_victimId, this, removeId);
            return string.Empty;
        }

        /// <summary>
        /// this uses Unity's overloaded bool, which is false for a destroyed object, so a late
        /// callback on a destroyed row does nothing.
        /// </summary>
        public void ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            if (userInfo.Valid() && this)
            {
                Fill(_message, null);
            }
        }

        /// <summary>
        /// Takes the names shown in the row's user label; Success returns silently, and every other
        /// reply opens an error warning box.
        /// </summary>
        private void JoinRequestReplyHandler(ClanReply reply)
        {
            string msg;
            var name = UserLabelScript.Username.text;
            var clanname = UserLabelScript.Clanname.text;
            bool isError = true;
            switch (reply)
            {
                case ClanReply.Success:
                    return;
                case ClanReply.NoSuchMember:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.NoSuchMember", clanname);
                    break;
                case ClanReply.AlreadyMember:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.AlreadyMember", name);
                    break;
                case ClanReply.InOtherClan:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.InOtherClan", name);
                    break;
                case ClanReply.Denied:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.Denied");
                    break;
                case ClanReply.NoSuchRequest:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.NoSuchRequest");
                    break;
                default:
                    msg = global::Unity.Localization.LangUtils.Lang("ClanChat.JoinRequest.Failed", name);
                    Debug.Log("Unhandled JoinRequest reply: reply = " + reply);
                    break;
            }
            MessageBoxLayer.Warning(msg, isError);
        }
    }
}
