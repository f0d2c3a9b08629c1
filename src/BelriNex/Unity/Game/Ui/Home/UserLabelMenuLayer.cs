/*
 * Shows a popup context menu of actions for a clicked user label, placed near the mouse pointer.
 * OpenUserMenu creates one shared popup layer on first use and reuses it afterwards. ShowUserMenu
 * stores the label and the optional clan member that later button handlers act on, picks which
 * buttons to show from the local user's clan and rank, then positions the menu. Each button
 * handler closes the menu and either opens another screen or dialog, or sends a clan or chat
 * request whose reply callback shows a localized message box.
 */
using System;
using Common.Nexus;
using Common.Net;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using BelriNex.Model.Clan;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class UserLabelMenuLayer : UiLayerBase
    {
        public TextMeshProUGUI UserName;

        public GameObject InviteButton;
        public GameObject Promote;
        public GameObject Demote;
        public GameObject KickOut;
        public GameObject ViewClanButton;
        public GameObject ReportButton;
        public GameObject MuteButton;
        public GameObject Menu;
        public RectTransform Source;

        /// <summary>
        /// The label and clan member from the latest ShowUserMenu call. All button handlers and
        /// reply callbacks read these, so they refer to whichever user the menu was last opened
        /// for.
        /// </summary>
        private UserLabelScript _userLabelScript;
        private ClanMember _clanMember;

        /// <summary>
        /// Shared popup created lazily by OpenUserMenu and kept for later calls.
        /// </summary>
        private static UserLabelMenuLayer _instance;

        /// <summary>
        /// A null label or the local user's own label opens nothing. clanMember may be null, which
        /// hides the promote, demote and kick buttons.
        /// </summary>
        public static void OpenUserMenu(UserLabelScript userLabelScript, ClanMember clanMember = null)
        {
            if (userLabelScript == null || userLabelScript.GetUserId() == Share.Client.Auth.User) // Сам на себя
                return;

            if (_instance == null)
            {
                _instance = Share.UiLayerManager.InstantiateLayer<UserLabelMenuLayer>(LayerUiMode.Popup);
                // Starts inactive so the layer stays hidden until ShowUserMenu sets Active.
                _instance.gameObject.SetActive(false);
            }

            _instance.ShowUserMenu(userLabelScript, clanMember);
        }

        private void ShowUserMenu(UserLabelScript userLabelScript, ClanMember clanMember)
        {
            if (userLabelScript == null)
                return;

            // Without clan info the member is dropped. This hides the rank buttons and keeps the
            // inMyClan check below from reading Id on a null ClanInfo.
            if (userLabelScript.ClanInfo == null)
                clanMember = null;

            _userLabelScript = userLabelScript;
            _clanMember = clanMember;

            var hero = Share.User;
            UserName.text = _userLabelScript.Username.text;
            // Invite is offered only when the local user has a clan, the label shows no clan
            // block, and the local rank is allowed to invite.
            InviteButton.SetActive(hero.Clan != ObjectId.None && !_userLabelScript.ClanBlock.activeSelf && ClanPermissions.CanInvite(hero.ClanRank));
            // View clan is offered for a user shown with a clan block but opened without a member
            // entry.
            ViewClanButton.SetActive(_clanMember == null && _userLabelScript.ClanBlock.activeSelf);
            // Report and mute appear only for labels tagged GlobalChatMessages, and mute follows
            // report.
            ReportButton.SetActive(_userLabelScript.CompareTag("GlobalChatMessages"));
            MuteButton.SetActive(ReportButton.activeSelf);


            var heroRank = hero.ClanRank;
            var inMyClan = _clanMember != null && hero.Clan == _userLabelScript.ClanInfo.Id;
            // A lower numeric rank is a higher rank. Promote requests Rank - 1, so it is hidden
            // for Leader; demote requests Rank + 1, so it is hidden for Newbie.
            Promote.SetActive(inMyClan && _clanMember.Rank != ClanRank.Leader && ClanPermissions.CanChangeRank(heroRank, _clanMember.Rank));
            Demote.SetActive(inMyClan && _clanMember.Rank != ClanRank.Newbie && ClanPermissions.CanChangeRank(heroRank, _clanMember.Rank));
            KickOut.SetActive(inMyClan && ClanPermissions.CanRemove(heroRank, _clanMember.Rank));

            // Puts this layer last among its siblings so it draws above them.
            gameObject.transform.SetAsLastSibling();
            Active = true;
            // Forces a layout pass so that the menu size measured in SetPosition includes the
            // buttons just shown or hidden.
            Canvas.ForceUpdateCanvases();
            SetPosition();
        }

        /// <summary>
        /// Places the menu at the pointer, shifting it vertically to stay on screen and moving
        /// Source by the overflow. Example: with a scaled menu height of 200 and pointer y at 50,
        /// bottomOverflow is -50, so Source's local y becomes -50 and the menu goes to y 100.
        /// </summary>
        private void SetPosition()
        {
            Vector2 mousePosition = Input.mousePosition;
            var menu = Menu.RectTransform();
            var menuHeight = menu.GetHeight() * menu.lossyScale.y;
            var menuWidth = menu.GetWidth() * menu.lossyScale.x;
            var bottomOverflow = mousePosition.y - menuHeight / 2;
            var topOverflow = Screen.height - mousePosition.y - menuHeight / 2;
            if (bottomOverflow < 0)
            {
                Source.localPosition = new Vector3(Source.localPosition.x, bottomOverflow, Source.localPosition.z);
                mousePosition.y -= bottomOverflow;
            }
            else if (topOverflow < 0)
            {
                Source.localPosition = new Vector3(Source.localPosition.x, -topOverflow, Source.localPosition.z);
                mousePosition.y += topOverflow;
            }
            else
            {
                Source.localPosition = new Vector3(Source.localPosition.x, 0, Source.localPosition.z);
            }
            // The menu starts one arrow width to the right of the pointer. If its right edge would
            // pass Screen.width, it moves left by its own width.
            var arrowWidth = Source.GetChild(0).RectTransform().GetWidth() * Source.lossyScale.x;
            mousePosition.x += arrowWidth;
            if (mousePosition.x + menuWidth > Screen.width)
                mousePosition.x -= menuWidth;
            menu.position = mousePosition;
        }

        public void CloseUserMenu()
        {
            Active = false;
        }

        public void OnInfoButtonClick()
        {
            CloseUserMenu();
            Share.PrimaryScenes.ShowUserInfo(_userLabelScript.GetUserId());
        }

        public void OnVisitButtonClick()
        {
            Share.PrimaryScenes.ShowSeeUser(_userLabelScript.GetUserId());
            CloseUserMenu();
        }

        public void OnViewClanButtonClick()
        {
            Share.PrimaryScenes.ShowClanInfo(_userLabelScript.ClanInfo.Id);
            CloseUserMenu();
        }

        public void OnInviteButtonClick()
        {
            MessageBoxLayer.ShowClanInvite(_userLabelScript.GetUserId(), _userLabelScript.GetUserName());
            CloseUserMenu();
        }

        /// <summary>
        /// Asks for a reason text. The Dismiss request is sent only when the dialog invokes the
        /// action, after this menu has already closed.
        /// </summary>
        public void OnRemoveMemberButtonClick()
        {
            UnityAction<string> doYesNoAction = (reason) =>
                {
                    Share.Client.Clan.Dismiss(_userLabelScript.GetUserId(), reason, OnRemoveClanMemberReply);
                };
            MessageBoxLayer.ShowInputTextDialog(LangUtils.Lang<string>("MessageBox.RemoveClanMember.Question", _userLabelScript.GetUserName()), LangUtils.Lang("MessageBox.RemoveClanMember.Placeholder"), doYesNoAction, LangUtils.Lang("MessageBox.RemoveClanMember.ActionText"));
            CloseUserMenu();
        }

        /// <summary>
        /// Only Success passes false as Warning's second argument; every failure passes true.
        /// Unknown replies are logged and shown as a generic failure.
        /// </summary>
        private void OnRemoveClanMemberReply(ClanReply reply)
        {
            string msg;
            var closeState = true;
            switch (reply)
            {
                case ClanReply.Success:
                    msg = LangUtils.Lang<string>("MessageBox.RemoveClanMember.Success", _userLabelScript.GetUserName());
                    closeState = false;
                    break;
                case ClanReply.NoSuchMember:
                    msg = LangUtils.Lang("MessageBox.RemoveClanMember.NoSuchMember");
                    break;
                case ClanReply.Denied:
                    msg = LangUtils.Lang("MessageBox.RemoveClanMember.Denied");
                    break;
                default:
                    Debug.LogWarning("Unhandled remove clan member ClanReply: " + reply);
                    msg = LangUtils.Lang("MessageBox.RemoveClanMember.Failed");
                    break;
            }
            MessageBoxLayer.Warning(msg, closeState);
        }

        public void OnPromoteButtonClick()
        {
            CloseUserMenu();
            // When the new rank, Rank - 1, would be Leader, a confirmation dialog runs DoPromote.
            // Other promotions are sent at once.
            if ((int)_clanMember.Rank - 1 == (int)ClanRank.Leader)
            {
                Action questionAction = DoPromote;
                MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("MessageBox.ChangeRank.Header"), LangUtils.Lang<string>("MessageBox.ChangeRank.Txt", _userLabelScript.GetUserName()), new UnityAction(questionAction));
            }
            else
            {
                DoPromote();
            }
        }

        private void DoPromote()
        {
            Share.Client.Clan.ChangeRank(_clanMember.User, _clanMember.Rank - 1, reply => OnChangeRankClanReply(reply, true));
        }

        public void OnDemoteButtonClick()
        {
            Share.Client.Clan.ChangeRank(_clanMember.User, _clanMember.Rank + 1, reply => OnChangeRankClanReply(reply, false));
            CloseUserMenu();
        }

        /// <summary>
        /// On success, the rank text is computed from _clanMember.Rank plus or minus one, the same
        /// rank that was requested, because _clanMember is not updated here.
        /// </summary>
        private void OnChangeRankClanReply(ClanReply reply, bool promotion)
        {
            string msg;
            switch (reply)
            {
                case ClanReply.Success:
                    msg = promotion
                              ? LangUtils.Lang("MessageBox.ChangeRank.Promoted", _userLabelScript.GetUserName(), GetRankText(_clanMember.Rank - 1))
                              : LangUtils.Lang("MessageBox.ChangeRank.Demoted", _userLabelScript.GetUserName(), GetRankText(_clanMember.Rank + 1));
                    break;
                case ClanReply.Denied:
                    msg = LangUtils.Lang("MessageBox.ChangeRank.Denied");
                    break;
                case ClanReply.NoSuchMember:
                    msg = LangUtils.Lang("MessageBox.ChangeRank.NoSuchMember");
                    break;
                default:
                    Debug.LogWarning("Unhandled change rank ClanReply: " + reply);
                    msg = LangUtils.Lang("MessageBox.ChangeRank.Failed");
                    break;
            }
            MessageBoxLayer.Warning(msg, true);
        }

        /// <summary>
        /// The "G" format yields the enum member name, so Leader maps to the key ClanRank.Leader.
        /// </summary>
        private static string GetRankText(ClanRank rank)
        {
            return LangUtils.Lang(string.Format("ClanRank.{0}", rank.ToString("G")));
        }

        /// <summary>
        /// The complaint is sent only if the user confirms. The prompt uses the name shown in the
        /// menu.
        /// </summary>
        public void OnReportButtonClick()
        {
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang<string>("UserLabelMenuLayer.Confirmation", UserName.text), () =>
                {
                    Share.Client.Chat.Complaint(_userLabelScript.GetUserId(), ComplaintReplyHandler);
                });
            CloseUserMenu();
        }

        public void OnMuteButtonClick()
        {
            Share.Client.Chat.Ignore(_userLabelScript.GetUserId());
            CloseUserMenu();
        }

        /// <summary>
        /// Follows the same pattern as OnRemoveClanMemberReply: success passes false to Warning,
        /// all other replies pass true, and unknown replies are logged.
        /// </summary>
        private static void ComplaintReplyHandler(ComplaintReply complaintReply)
        {
            string complaintMsg;
            bool closeState = true;
            switch (complaintReply)
            {
                case ComplaintReply.Success:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.Success");
                    closeState = false;
                    break;
                case ComplaintReply.AlreadyComplainted:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.AlreadyComplainted");
                    break;
                case ComplaintReply.NoSuchMember:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.NoSuchMember");
                    break;
                case ComplaintReply.NotInChat:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.NotInChat");
                    break;
                case ComplaintReply.TooMany:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.TooMany");
                    break;
                default:
                    complaintMsg = LangUtils.Lang("ChatLayer.ComplaintReply.Failed");
                    Debug.LogWarning("Unhandled complaint reply: " + complaintReply);
                    break;
            }
            MessageBoxLayer.Warning(complaintMsg, closeState);
        }
    }
}
