/*
 * Shows one clan's profile inside a window panel and keeps it current while that clan is the
 * user's own clan. SetClan(ObjectId) stores the id, adjusts event subscriptions through
 * Resubscribe, then requests the profile asynchronously; the reply fills the labels, the buttons
 * and the member list. Member-change, member-removal and clan-change events trigger a fresh
 * profile request, but only while the shown clan equals Share.User.Clan; _subscribedClanId records
 * whether those handlers are attached. The join, leave, mail, change and perks buttons call the
 * client or other scenes, and the reply handlers report the outcome in message boxes.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Client;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class ClanInfoPanel : WindowContentPanel
    {
        public TextMeshProUGUI ClanLevel;
        public TextMeshProUGUI ClanName;
        public Image ClanIcon;
        public ParameterBar ParameterBar;
        public TextMeshProUGUI Members;
        public TextMeshProUGUI TotalHonor;
        public TextMeshProUGUI ClanType;
        public TextMeshProUGUI HonorRequired;
        public TextMeshProUGUI Location;
        public TextMeshProUGUI Description;
        public GameObject ClanAffiliationButton;
        public GameObject ClanMailButton;
        public GameObject ClanChangeButton;
        public GameObject ButtonsPanel;
        public Transform ClanMembersList;
        public ClanMembersScrollOptimizer ScrollOptimizer;
        /// <summary>
        /// Invoked by OnClanPerksButton; while it is null the perks button does nothing.
        /// </summary>
        public Action OnClanPerksAction;
        /// <summary>
        /// Id of the clan being shown. It is set before the profile arrives and is what GetContext
        /// saves.
        /// </summary>
        private ObjectId _clanId;
        /// <summary>
        /// Last profile received. It stays null until the first reply, and the join, leave and
        /// change handlers read the clan name and options from it.
        /// </summary>
        private Clan _clanProfile;
        /// <summary>
        /// Clan whose member events are currently hooked, or ObjectId.None when no handlers are
        /// attached; Resubscribe compares it against _clanId.
        /// </summary>
        private ObjectId _subscribedClanId;
        /// <summary>
        /// Makes the ClanChanged hookup in SetClan happen once per panel instance, so repeated
        /// SetClan calls don't stack handlers.
        /// </summary>
        private bool _subscribedToChangeClan;
        /// <summary>
        /// ScrollOptimizer.Init runs only on the first SetClan call.
        /// </summary>
        private bool _firstOpening = true;

        /// <summary>
        /// The private constructor fixes the base panel Type to ClanInfo.
        /// </summary>
        private ClanInfoPanel() : base(PanelType.ClanInfo)
        {
        }

        /// <summary>
        /// activeTab is ignored because this panel has no tabs.
        /// </summary>
        public override void FillPanel(ObjectId id, int activeTab = -1)
        {
            SetClan(id);
        }

        /// <summary>
        /// Runs on the client's ClanChanged event. Share.User.Clan may no longer match the shown
        /// clan, so the subscriptions are re-evaluated.
        /// </summary>
        private void ClanChanged()
        {
            Resubscribe();
        }

        /// <summary>
        /// Attaches member handlers only while the shown clan is the user's clan, and keeps at most
        /// one set of them. For example, a user in clan A views A and handlers attach; they view B
        /// and handlers detach; they view A again and handlers attach. Viewing A while already
        /// subscribed to A changes nothing.
        /// </summary>
        private void Resubscribe()
        {
            if (_clanId == Share.User.Clan)
            {
                // Skipping when the ids already match avoids adding the same handlers twice.
                if (_subscribedClanId != _clanId)
                {
                    // Old handlers are removed first, so events for the previously shown clan stop
                    // refreshing this panel.
                    if (_subscribedClanId.Valid)
                    {
                        Unsubscribe();
                    }
                    // An invalid id, such as None, is never subscribed.
                    if (_clanId.Valid)
                    {
                        Subscribe();
                    }
                }
            }
            else if (_subscribedClanId.Valid)
            {
                // The shown clan isn't the user's, so any live handlers are dropped.
                Unsubscribe();
            }
        }

        /// <summary>
        /// Entry point for showing a clan by id. When dontSetMembers is true, the reply refreshes
        /// the header fields and buttons but leaves the current member list in place.
        /// </summary>
        public void SetClan(ObjectId clanId, bool dontSetMembers = false)
        {
            if (!_subscribedToChangeClan) {
                Share.Client.Clan.ClanChanged += ClanChanged;
                _subscribedToChangeClan = true;
            }
            _clanId = clanId;
            Resubscribe();
            // The header is reset on every call.
            Header = LangUtils.Lang("ClanInfo.Header");
            if (_firstOpening) {
                ScrollOptimizer.Init();
                _firstOpening = false;
            }
            // The profile arrives asynchronously; the callback passes it, with the same
            // dontSetMembers flag, to the private overload that paints the panel.
            Share.Client.Info.RequestClanProfile(clanId, delegate (Clan clanProfile) { SetClan(clanProfile, dontSetMembers); });
        }

        /// <summary>
        /// Paints the whole panel from a received profile and makes the panel visible.
        /// </summary>
        private void SetClan(Clan clanProfile, bool dontSetMembers)
        {
            _clanProfile = clanProfile;
            ClanIconHelper.SetImage(ClanIcon, clanProfile.Options.Icon, false);
            ClanLevel.text = string.Empty;
            if (Share.IsDebug)
            {
                // In debug builds the clan id is appended to the name.
                ClanName.text = _clanProfile.Options.Name + " " + _clanId;
            }
            else
            {
                ClanName.text = _clanProfile.Options.Name;
            }
            // Shows the member count over a fixed cap of 50; for example, 12 members gives
            // "12/50".
            Members.text = $"{_clanProfile.Members.Count}/{50}";
            TotalHonor.text = _clanProfile.Rating.ToStringWithSpaces();
            ClanType.text = _clanProfile.Options.Open ? LangUtils.Lang("ClanInfo.Type.Anyone") : LangUtils.Lang("ClanInfo.Type.InviteOnly");
            HonorRequired.text = _clanProfile.Options.MinRating.ToStringWithSpaces();
            Location.text = Countries.Name(_clanProfile.Options.Country);
            Description.text = _clanProfile.Options.Description;
            ObjectId clan = Share.User.Clan;
            // The join/leave button is visible when the user has no clan (join) or belongs to this
            // clan (leave); it is hidden for members of any other clan.
            ClanAffiliationButton.SetActive(clan == ObjectId.None || clan == _clanId);
            if (ClanAffiliationButton.activeSelf)
            {
                // The label is chosen from the same clan check: no clan gives Join, otherwise
                // Leave.
                ClanAffiliationButton.FindComponentRecursive<TextMeshProUGUI>().text = (clan == ObjectId.None ? LangUtils.Lang("ClanInfo.Join") : LangUtils.Lang("ClanInfo.Leave"));
            }
            // The mail button appears only for members of this clan whose rank ClanPermissions
            // allows to send mail.
            ClanMailButton.SetActive(clan == _clanId && ClanPermissions.CanSendMail(Share.User.ClanRank));
            // The change button appears only for the leader of this clan.
            ClanChangeButton.SetActive(clan == _clanId && Share.User.ClanRank == ClanRank.Leader);
            // The whole button row follows the affiliation button. The mail and change buttons can
            // only be active when the affiliation button is too, so they are never hidden by this
            // line.
            ButtonsPanel.SetActive(ClanAffiliationButton.activeSelf);
            // The scroll list gets the clan id before any items are set.
            ScrollOptimizer.Clan = _clanId;
            if (!dontSetMembers)
            {
                // The scroll list receives a new list built from the profile's members.
                ScrollOptimizer.SetItems(new List<ClanMember>(clanProfile.Members));
            }
            // The panel becomes visible only once a profile has arrived.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Reopens the panel from the id saved by GetContext.
        /// </summary>
        public override void RestoreFromContext(WindowContext windowContext)
        {
            SetClan(windowContext.ObjectId);
        }

        /// <summary>
        /// The user has no clan, so the join path runs; otherwise the button was shown only for the
        /// user's own clan and means leave.
        /// </summary>
        public void OnClanAffiliationButton()
        {
            if (Share.User.Clan.Empty)
            {
                // Joining needs a ClanBunker building of level 1 or more. A missing building or
                // one at level 0 shows a warning and stops before any request.
                Building building = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.ClanBunker]);
                if (building == null || building.Level < 1)
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.JoinClan.NoBunker"), true);
                    return;
                }
                // The reply goes to JoinClanReplyHandler.
                Share.Client.Clan.Join(_clanId, 0L, JoinClanReplyHandler);
            }
            else
            {
                // Opens the leave confirmation; the server reply goes to LeaveClanReplyHandler.
                MessageBoxLayer.ShowLeaveClanDialog(LeaveClanReplyHandler, _clanProfile.Options.Name);
            }
        }

        public void OnClanMailButton()
        {
            // The entered text goes to SendClanMail. The value 2000 is the same number shown in
            // the TooLong reply message.
            MessageBoxLayer.ShowInputTextDialog(LangUtils.Lang("ClanInfo.ClanMailHeader"), LangUtils.Lang("ClanInfo.ClanMailPlaceholder"), SendClanMail, LangUtils.Lang("ClanInfo.ClanMailActionText"), 2000);
        }

        /// <summary>
        /// Opens the clan-editing scene with the last received profile.
        /// </summary>
        public void OnClanChangeButton()
        {
            Share.PrimaryScenes.ShowChangeClan(_clanProfile);
        }

        /// <summary>
        /// Attached to ClanChanged while subscribed; triggers a full refresh that includes the
        /// member list.
        /// </summary>
        private void ResetPanel()
        {
            UpdatePanel(false);
        }

        /// <summary>
        /// When the panel is active, the profile is requested again. When it is hidden, only the
        /// subscriptions are corrected, so no request is made.
        /// </summary>
        private void UpdatePanel(bool dontSetMembers = true)
        {
            if (gameObject.activeInHierarchy)
            {
                SetClan(_clanId, dontSetMembers);
            }
            else
            {
                Resubscribe();
            }
        }

        /// <summary>
        /// Any member change triggers a full profile request instead of patching the single entry.
        /// </summary>
        public void OnMemberChanged(ClanMember clanMember)
        {
            UpdatePanel(false);
        }

        /// <summary>
        /// A removed member also triggers a full profile request.
        /// </summary>
        public void OnMemberRemoved(ObjectId id)
        {
            UpdatePanel(false);
        }

        /// <summary>
        /// The id is recorded first, so later Resubscribe calls see that handlers are attached.
        /// </summary>
        private void Subscribe()
        {
            _subscribedClanId = _clanId;
            Share.Client.Clan.ClanChanged += ResetPanel;
            Share.Client.Clan.MemberChanged += OnMemberChanged;
            Share.Client.Clan.MemberRemoved += OnMemberRemoved;
        }

        /// <summary>
        /// Mirrors Subscribe. Removing a delegate that isn't attached to a C# event has no effect.
        /// </summary>
        private void Unsubscribe()
        {
            _subscribedClanId = ObjectId.None;
            Share.Client.Clan.ClanChanged -= ResetPanel;
            Share.Client.Clan.MemberChanged -= OnMemberChanged;
            Share.Client.Clan.MemberRemoved -= OnMemberRemoved;
        }

        /// <summary>
        /// On success the panel is refreshed, so the button label switches from Join to Leave.
        /// </summary>
        private void JoinClanReplyHandler(ClanReply reply)
        {
            MessageBoxLayer.ShowJoinClanReply(reply, _clanProfile.Options.Name);
            if (reply == ClanReply.Success)
            {
                ResetPanel();
            }
        }

        /// <summary>
        /// A successful leave closes the InfoAndRatings scene and shows a message box with
        /// closeAfter false. Every other reply uses closeAfter true, and the unexpected replies are
        /// logged.
        /// </summary>
        private void LeaveClanReplyHandler(ClanReply leaveClanReply)
        {
            string message;
            string arg = _clanProfile.Options.Name;
            bool closeAfter = true;
            switch (leaveClanReply)
            {
                case ClanReply.Success:
                    message = LangUtils.Lang("MessageBox.LeaveClan.Success", arg);
                    Share.PrimaryScenes.InfoAndRatings.Close();
                    closeAfter = false;
                    break;
                case ClanReply.NoSuchMember:
                    message = LangUtils.Lang("MessageBox.LeaveClan.NoSuchMember", arg);
                    break;
                case ClanReply.Denied:
                    message = LangUtils.Lang("MessageBox.LeaveClan.Failed");
                    Debug.LogError("The player can't leave clan because he is denied. It's strange.");
                    break;
                default:
                    message = LangUtils.Lang("MessageBox.LeaveClan.Failed");
                    Debug.LogWarning("Unhandled leaveClanReply: " + leaveClanReply);
                    break;
            }
            MessageBoxLayer.Warning(message, closeAfter);
        }

        /// <summary>
        /// The server reply goes to OnClanMailReply.
        /// </summary>
        private void SendClanMail(string text)
        {
            Share.Client.Clan.Mail(text, OnClanMailReply);
        }

        /// <summary>
        /// Maps each mail reply to a message. Success uses closeAfter false, other replies use
        /// true, and unrecognised replies are logged.
        /// </summary>
        private void OnClanMailReply(ClanReply reply)
        {
            string message;
            bool closeAfter = true;
            switch (reply)
            {
                case ClanReply.Success:
                    message = LangUtils.Lang("MessageBox.ClanMail.Success");
                    closeAfter = false;
                    break;
                case ClanReply.Denied:
                    message = LangUtils.Lang("MessageBox.ClanMail.Denied");
                    break;
                case ClanReply.TooShort:
                    message = LangUtils.Lang("MessageBox.ClanMail.TooShort");
                    break;
                case ClanReply.TooLong:
                    message = LangUtils.Lang("MessageBox.ClanMail.TooLong", 2000);
                    break;
                default:
                    Debug.LogWarning("Unhandled clan mail ClanReply: " + reply);
                    message = LangUtils.Lang("MessageBox.ClanMail.Failed");
                    break;
            }
            MessageBoxLayer.Warning(message, closeAfter);
        }

        public void OnClanPerksButton()
        {
            if (OnClanPerksAction != null)
            {
                OnClanPerksAction();
            }
        }

        /// <summary>
        /// Only the clan id is saved; RestoreFromContext requests everything else again.
        /// </summary>
        public override WindowContext GetContext()
        {
            return new WindowContext { ObjectId = _clanId };
        }
    }
}
