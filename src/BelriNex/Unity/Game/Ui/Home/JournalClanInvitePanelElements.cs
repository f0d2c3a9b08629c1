/*
 * A journal row for a clan invitation. Fill stores the message and registers this row with
 * UserLabelUpdater for the clan, which later calls ShowInfo to write the text once the clan info
 * is known. Accept and reject send requests to the server and show the reply in a message box.
 */
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.User;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class JournalClanInvitePanelElements : MonoBehaviour, IFillableMessageView, IUserLabel
    {
        public Button AcceptButton;
        public Button RejectButton;

        public TimeAgoScript TimeAgo;

        public UserLabelScript UserLabel;

        public TextMeshProUGUI Text;

        private Message _message;
        private string _param;

        private ObjectId _clanId;

        /// <summary>
        /// Missing or invalid clan info leaves the text empty. The sender label and time are also
        /// set only once valid info arrives.
        /// </summary>
        void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            if (info == null || info.Valid() == false)
            {
                Text.text = string.Empty;
                return;
            }

            string clanName = info.Name;
            UserLabel.SetUser(_message.Header.From);
            TimeAgo.SetTime(_message.Time);
            // A non-empty param is added after a colon, and an empty or null one adds nothing.
            string extra = string.IsNullOrEmpty(_param) ? _param : $": {_param}";
            Text.text = $"{LangUtils.Lang<string>("Journal.Mail.Invitation", clanName)}{extra}";
        }

        /// <summary>
        /// A null message is ignored and the row keeps its earlier state. The previous clan id is
        /// passed to RegisterClan before it is replaced.
        /// </summary>
        public void Fill(Message? m, string param)
        {
            if (m == null)
                return;
            _message = (Message) m;
            _param = param;
            ObjectId clan = ((ClanMessageBody) _message.Body).Clan;
            UserLabelUpdater.Instance.RegisterClan(clan, this, _clanId);
            _clanId = clan;
        }
        
        /// <summary>
        /// Checked locally before any request: the city needs a clan bunker of level 1 or more, and
        /// the user must not already be in a clan.
        /// </summary>
        public void OnAccept()
        {
            ClanBunkerBuilding bunker = Share.City.Buildings.ClanBunker();
            if (bunker == null || bunker.Level < 1)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.JoinClan.NoBunker"));
                return;
            }

            if (!Share.User.Clan.Empty)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("Journal.AcceptInvite.AlreadyMember"));
                return;
            }

            Share.Client.Clan.Join(((ClanMessageBody)_message.Body).Clan, _message.Id, JoinClanReplyHandler);
        }

        /// <summary>
        /// The clan name comes from cached info and is empty when that info is missing or invalid.
        /// </summary>
        private void JoinClanReplyHandler(ClanReply joinClanReply)
        {
            ObjectId cId = ((ClanMessageBody)_message.Body).Clan;
            ClanInfo info = Share.Client.Info.Clan.Get(cId);
            string clanName = info != null && info.Valid() ? info.Name : string.Empty;
            MessageBoxLayer.ShowJoinClanReply(joinClanReply, clanName);
        }

        public void OnReject()
        {
            Share.Client.Clan.RejectInvite(_message.Id, RejectInviteReplyHandler);
        }

        private void RejectInviteReplyHandler(ClanReply joinClanReply)
        {
            string text;
            bool warning = true;
            // Only success gives a non-warning box with the clan name. InvitationRequired has its
            // own text, and any other reply gets a generic failure text and is logged.
            switch (joinClanReply)
            {
                case ClanReply.Success:
                    ObjectId cId = ((ClanMessageBody) _message.Body).Clan;
                    ClanInfo info = Share.Client.Info.Clan.Get(cId);
                    string clanName = info != null && info.Valid() ? info.Name : string.Empty;
                    text = LangUtils.Lang<string>("Journal.RejectInvite.Success", clanName);
                    warning = false;
                    break;
                case ClanReply.InvitationRequired:
                    text = LangUtils.Lang("Journal.RejectInvite.InvitationRequired");
                    break;
                default:
                    text = LangUtils.Lang("Journal.RejectInvite.Failed");

                    Debug.Log($"Unhandled JoinClan reply: ClanReply = {joinClanReply}");
                    break;
            }
            MessageBoxLayer.Warning(text, warning);
        }
    }
}
