/*
 * Plays two players, a and b, against the one in-process server by restarting the client as each
 * in turn. Each restart swaps the data folder and PlayerPrefs, so the server alone carries chat,
 * clans, mail and invitations from one player to the other. Tests press UI handlers and then wait
 * with RunUntil, since replies come from the server over later frames. Results are read back from
 * TextMeshPro texts, which show localisation keys such as ClanRank.Elder. The private helpers
 * build on one another: CreateClan and Join repair the bunker first, CrewJoinedByA leaves a in b's
 * open clan, and Say with no text only opens the chat so its rows can be read.
 */
using System;
using System.Linq;
using Client.Net;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    /// <summary>
    /// Chat, clans, mail, ratings and other players, as two players see them from the host's start.
    /// A restart logs the previous client's disconnect, so errors count from each start on.
    /// </summary>
    public class SocialJobTests : HostJobs
    {
        [Fact]
        public void GlobalChatShowsTheMessagesSentAndAnotherPlayers()
        {
            // b posts first. After a's restart, a's empty text sends nothing, so three rows are
            // expected: b's one and a's two.
            Start("b");
            Say("hi from b");
            Start("a");
            Say("", "one", "two");

            Assert.True(RunUntil(() => Rows().Length == 3));
            // The texts are sorted before comparing, so the order in which the rows arrive does
            // not matter.
            Assert.Equal(new[] {"hi from b", "one", "two"}, Rows().Select(r => r.MessageText.text).OrderBy(t => t));
            Assert.Empty(Errors);
        }

        [Fact]
        public void APlayerIsReportedAndMutedFromTheirChatRow()
        {
            Start("b");
            Say("spam");
            Start("a");
            // Say with no texts only opens the chat, so b's row can be read.
            Say();
            RunUntil(() => Rows().Length == 1);

            // The row's user label opens the menu for b, where both report and mute are offered.
            var menu = Menu(Rows()[0].UserLabelScript);
            Assert.True(menu.ReportButton.activeSelf && menu.MuteButton.activeSelf);
            menu.OnReportButtonClick();
            // Confirms the complaint in the message box; the success key then shows.
            Box().OnAction();
            Assert.True(Sees("ChatLayer.ComplaintReply.Success"));
            // The menu is opened again from the row's label. Muting b removes b's only row, so the
            // chat is left empty.
            Menu(Rows()[0].UserLabelScript).OnMuteButtonClick();

            Assert.Empty(Rows());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AClanIsCreatedWithANameAndGemsForTheMissingGold()
        {
            Start("a");
            RepairBunker();
            OpenClanSearch();
            Search().OnCreateClanButtonClick();
            var create = Object.FindObjectOfType<CreateClanLayer>();
            // With no name entered, creation is refused with the bad-name warning.
            create.OnCreateButtonClick();
            Assert.True(Sees("MessageBox.CreateClan.BadName"));

            create.Name.text = "Crew";
            create.CreateButton.OnClick();
            // The gem count is read before the cost box is accepted, so the drop in gems proves
            // that gems paid for the missing gold.
            var gems = Share.City.Resources.Value[ResourceId.Gems];
            Box().OnAction();

            Assert.True(RunUntil(() => Share.User.Clan.Valid));
            Assert.True(Share.City.Resources.Value[ResourceId.Gems] < gems);
            Assert.Equal("Crew", Share.Client.Info.Clan.Get(Share.User.Clan).Name);
            Assert.True(Sees("MessageBox.CreateClan.Success"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ClansAreFoundByNameOrRecommendedAndTheirPageOpens()
        {
            Start("b");
            CreateClan("Crew");
            Start("a");
            OpenClanSearch();
            // b's clan is listed as recommended before any search is made.
            Assert.True(RunUntil(() => ClanRows().Length == 1));

            // "zzz" finds nothing. The lowercase start "cre" still finds Crew.
            Search().SearchString.text = "zzz";
            Search().OnSearchButtonClick();
            Assert.True(Sees("SearchClan.DataNotFound"));
            Search().SearchString.text = "cre";
            Search().OnSearchButtonClick();
            Assert.True(RunUntil(() => ClanRows().Length == 1));
            ClanRows()[0].OnClanClick();

            // The name text may hold more after "Crew". The null check covers the frames before
            // the page exists.
            Assert.True(RunUntil(() => Page()?.ClanName.text.StartsWith("Crew") == true));
            // One member, b, out of a limit of 50.
            Assert.Equal("1/50", Page().Members.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void APlayerJoinsAClanOnceTheBunkerStandsAndLeavesIt()
        {
            Start("b");
            var clan = CreateClan("Crew");
            Start("a");
            Share.PrimaryScenes.ShowClanInfo(clan);
            RunUntil(() => Page()?.ClanName.text.StartsWith("Crew") == true);
            Page().OnClanAffiliationButton();
            // a's bunker is not repaired yet, so joining is refused.
            Assert.True(Sees("MessageBox.JoinClan.NoBunker"));

            RepairBunker();
            Page().OnClanAffiliationButton();
            // The clan is open, so the same button joins at once and the page shows two members.
            Assert.True(RunUntil(() => Share.User.Clan == clan && Page()?.Members.text == "2/50"));
            // Now the button leaves the clan, and the box confirms it.
            Page().OnClanAffiliationButton();
            Box().OnAction();

            Assert.True(RunUntil(() => !Share.User.Clan.Valid));
            Assert.True(Sees("MessageBox.LeaveClan.Success"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ClanChatReachesTheMembersAndShowsTheEarlierMessagesOnJoinAndRestart()
        {
            Start("b");
            var clan = CreateClan("Crew");
            // b is in the clan now, and the test's checks read this message from the clan chat.
            Say("welcome");
            Start("a");
            Join(clan);
            Say();
            // Right after joining, a sees only b's earlier welcome.
            Assert.True(RunUntil(() => Rows().Length == 1));
            Say("thanks");
            Start("b");
            Say();

            // After b's restart, both the welcome and a's thanks load again.
            Assert.True(RunUntil(() => Rows().Length == 2));
            Assert.Equal(new[] {"thanks", "welcome"}, Rows().Select(r => r.MessageText.text).OrderBy(t => t));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AReplaySharedInTheClanChatNamesTheBattleAndTheClan()
        {
            Start("b");
            var clan = CreateClan("Crew");
            // An arbitrary battle id. The message must carry it and the clan back unchanged.
            var battle = new ObjectId(0, 77L);
            Share.Client.Clan.ChatReplay("watch this", battle);

            // Read from the client's clan chat data, not from the screen.
            Assert.True(RunUntil(() => Share.Client.Clan.Chat.Any(m => m.Body is ReplayMessageBody)));
            var replay = (ReplayMessageBody) Share.Client.Clan.Chat.First(m => m.Body is ReplayMessageBody).Body;
            Assert.Equal(battle, replay.Battle);
            Assert.Equal(clan, replay.Clan);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ClanMailReachesTheMembersJournal()
        {
            var clan = CrewJoinedByA();
            Start("b");
            Share.PrimaryScenes.ShowClanInfo(clan);
            // The mail button shows only once the page has loaded with b as the clan's leader.
            RunUntil(() => Page()?.ClanMailButton.activeSelf == true);
            Page().OnClanMailButton();
            Box().InputField.text = "war at noon";
            Box().OnAction();
            Assert.True(Sees("MessageBox.ClanMail.Success"));
            Start("a");
            OpenMail();

            // a's journal shows the mail's text after a's restart.
            Assert.True(Sees("war at noon"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheLeaderPromotesKicksAMemberAndEditsTheClanAndTheKickedPlayerDeclinesAnInvitation()
        {
            var clan = CrewJoinedByA();
            Start("b");
            Share.PrimaryScenes.ShowClanInfo(clan);
            // Waits for both member rows and for the other member's label to have its clan info
            // before its menu is opened.
            RunUntil(() => MemberRows().Length == 2 && OtherMember().UserLabelScript.ClanInfo != null);
            OtherMember().OnClanMemberClick();
            Object.FindObjectOfType<UserLabelMenuLayer>().OnPromoteButtonClick();
            // The promotion shows as the rank key ClanRank.Elder.
            Assert.True(RunUntil(() => OtherMember().Rank.text == "ClanRank.Elder"));
            // The member's profile, seen while they are in the clan and again once they are kicked.
            var kicked = OtherMember().UserLabelScript.GetUserId();
            // The label returned here is asked for again after the kick, and it must then hold no
            // clan info (asserted below).
            var profile = Profile(kicked);
            Share.PrimaryScenes.ShowClanInfo(clan);
            RunUntil(() => MemberRows().Length == 2);
            OtherMember().OnClanMemberClick();
            Object.FindObjectOfType<UserLabelMenuLayer>().OnRemoveMemberButtonClick();
            // Removing a member asks for a reason in the message box.
            Box().InputField.text = "inactive";
            Box().OnAction();
            Assert.True(RunUntil(() => MemberRows().Length == 1));
            Profile(kicked);
            Share.PrimaryScenes.ShowClanInfo(clan);
            RunUntil(() => Page()?.ClanChangeButton.activeSelf == true);

            // Change opens CreateClanLayer filled in for this clan. OnCreateButtonClick saves the
            // description and minimum rating.
            Page().OnClanChangeButton();
            var change = Object.FindObjectOfType<CreateClanLayer>();
            change.Desc.text = "only the best";
            change.MinRating.text = "100";
            change.OnCreateButtonClick();
            Share.PrimaryScenes.ShowClanInfo(clan);
            // The minimum rating shows in HonorRequired exactly as typed.
            Assert.True(RunUntil(() => Page()?.Description.text == "only the best" && Page().HonorRequired.text == "100"));
            Assert.Null(profile.ClanInfo);
            Start("a");

            Assert.False(Share.User.Clan.Valid);
            // a, now without a clan, posts in the global chat so that b has a row to invite from.
            Say("looking again");
            Start("b");
            InviteFromGlobalChat();
            Start("a");
            OpenMail();
            RunUntil(() => Invitations().Length == 1);
            Invitations()[0].OnReject();
            Assert.True(RunUntil(() => Shown("Journal.RejectInvite.Success") && Invitations().Length == 0));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnInvitedPlayerDeclinesAndThenAcceptsInTheJournal()
        {
            Start("a");
            // a repairs the bunker first, as joining needs it.
            RepairBunker();
            Say("looking for a clan");
            Start("b");
            CreateClan("Crew");
            InviteFromGlobalChat();
            Assert.True(Sees("MessageBox.InviteUser.Success"));
            // A second invitation while the first is still open is refused as already invited.
            InviteFromGlobalChat();
            Assert.True(Sees("MessageBox.InviteUser.AlreadyInvited"));
            Start("a");
            OpenMail();
            RunUntil(() => Invitations().Length == 1);
            Invitations()[0].OnReject();
            Assert.True(RunUntil(() => Shown("Journal.RejectInvite.Success") && Invitations().Length == 0));
            Start("b");
            // Once a has declined, b may invite again.
            InviteFromGlobalChat();
            Assert.True(Sees("MessageBox.InviteUser.Success"));
            Start("a");
            OpenMail();
            RunUntil(() => Invitations().Length == 1);
            // Accepting joins a to the clan and shows the join success key.
            Invitations()[0].OnAccept();

            Assert.True(RunUntil(() => Share.User.Clan.Valid && Shown("MessageBox.JoinClan.Success")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void HelpRequestedFromTheBunkerIsFilledByAMembersDonation()
        {
            CrewJoinedByA();
            // The bunker's request button, with a message, posts a help request that shows as 0 of
            // 10 troops in the clan chat.
            SelectBunker().RequestTroopsButton.Button.onClick.Invoke();
            Box().InputField.text = "need archers";
            Box().OnAction();
            Say();
            Assert.True(RunUntil(() => Rows().Length == 1 && Rows()[0].TroopsDonated.text == "0/10"));
            Start("b");
            // Two warriors stand ready in b's army (training them is the army's job).
            Share.City.Weapons.Change(WeaponType.Unit, BelriNex.GameServer.StarterConfig.Warrior, 2, null, false);
            Say();
            RunUntil(() => Rows().Any(r => r.TroopsDonated.text == "0/10"));
            Rows().First(r => r.TroopsDonated.text == "0/10").OnButtonClick();
            var donate = Object.FindObjectOfType<ChooseTroopsForHelpLayer>();
            // Choosing the first unit panel donates one warrior, so the row shows 1/10.
            donate.Content.GetComponentInChildren<WeaponPanelScript>().OnButton();

            Assert.True(RunUntil(() => Rows().Any(r => r.TroopsDonated.text == "1/10")));
            Start("a");
            // On a's restart the donation is there as clan units in a's city.
            Assert.True(Share.City.Weapons.ClanUnits.Weight > 0);
            Assert.Empty(Errors);
        }

        [Fact]
        public void RatingsShowMyLeagueTopPlayersTopClansAndFriends()
        {
            Start("b");
            CreateClan("Crew");
            Start("a");
            Share.PrimaryScenes.HomeScene.Layer.OnRatings();
            var board = Object.FindObjectOfType<LeaderboardPanel>();
            // The first tab's handler is called by hand; Tab then switches each following pair the
            // same way.
            board.OnMyLeagueTabChanged(true);
            Assert.True(RunUntil(() => board.MyLeaguePanel.gameObject.activeSelf));
            Tab(board.MyLeagueTab, board.TopPlayersTab, board.OnTopPlayersTabChanged);
            // Two players, a and b, and one clan, Crew, are expected in the lists.
            Assert.True(RunUntil(() => board.TopPlayersScrollOptimizer.PanelsCount == 2));
            Tab(board.TopPlayersTab, board.TopClansTab, board.OnTopClansTabChanged);
            Assert.True(RunUntil(() => board.TopClansScrollOptimizer.PanelsCount == 1));
            Tab(board.TopClansTab, board.FriendsTab, board.OnFriendsTabChanged);

            // Friends may show either its panel or its list.
            Assert.True(board.FriendsPanel.activeSelf || board.FriendsList.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnotherPlayersInfoShowsAndTheirBaseIsVisited()
        {
            Start("b");
            Say("visit me");
            Start("a");
            Say();
            RunUntil(() => Rows().Length == 1);
            var label = Rows()[0].UserLabelScript;
            Menu(label).OnInfoButtonClick();
            Object.FindObjectOfType<UserInfoAndClanSearchPanel>().OnUserInfoTabValueChanged(true);
            // The user tab must show the user of the chat row that was clicked. Closing
            // InfoAndRatings afterwards lets the same label's menu open again for the visit.
            Assert.True(RunUntil(() => Object.FindObjectOfType<UserInfoPanel>()?.User.GetUserId() == label.GetUserId()));
            Share.PrimaryScenes.InfoAndRatings.Close();

            Menu(label).OnVisitButtonClick();
            Assert.True(RunUntil(() => Share.Scenes.TopScene is SeeUserScene));
            Object.FindObjectOfType<SeeUserLayer>().OnBackButtonClick();
            Assert.True(RunUntil(() => Share.Scenes.TopScene is HomeScene));
            Assert.Empty(Errors);
        }

        /// <summary>
        /// Repairs the clan bunker at once with gems.
        /// </summary>
        private void RepairBunker()
        {
            // The bunker is upgraded and finished at once with gems. ImmediateBuild takes a worker
            // index, and the upgrade's worker is taken to be the last in the list.
            var bunker = Share.City.Buildings.IndexOf(Share.City.Buildings.ClanBunker());
            Share.CityService.Upgrade(bunker, true);
            Share.CityService.ImmediateBuild(Share.City.Workers.Count - 1, true);
            RunFrames(2);
        }

        /// <summary>
        /// Repairs the bunker and creates an open clan of that name, paying with gems what gold lacks.
        /// </summary>
        private ObjectId CreateClan(string name)
        {
            RepairBunker();
            Share.PrimaryScenes.ShowCreateClan();
            var create = Object.FindObjectOfType<CreateClanLayer>();
            create.Name.text = name;
            // An open clan lets Join enter it straight from the clan page, without an invitation.
            create.Opened.isOn = true;
            create.CreateButton.OnClick();
            Box().OnAction();
            // The clan id is valid only once the server has confirmed the clan.
            RunUntil(() => Share.User.Clan.Valid);
            return Share.User.Clan;
        }

        private void Join(ObjectId clan)
        {
            RepairBunker();
            Share.PrimaryScenes.ShowClanInfo(clan);
            // The join button shows only once the page has loaded. The Close after joining leaves
            // the info screens so the next step starts from the chat.
            RunUntil(() => Page()?.ClanAffiliationButton.activeSelf == true);
            Page().OnClanAffiliationButton();
            RunUntil(() => Share.User.Clan == clan);
            Share.PrimaryScenes.InfoAndRatings.Close();
        }

        /// <summary>
        /// Player b's clan "Crew", which a joins; a plays on.
        /// </summary>
        private ObjectId CrewJoinedByA()
        {
            Start("b");
            var clan = CreateClan("Crew");
            Start("a");
            Join(clan);
            return clan;
        }

        /// <summary>
        /// Opens the chat on its first tab and sends each text from the input field.
        /// </summary>
        private static void Say(params string[] texts)
        {
            var chat = Share.PrimaryScenes.Chat;
            // The toggle is set and its handler called, both as a tap does. An open chat is left
            // as it is.
            if (!chat.Opener.isOn)
            {
                chat.Opener.isOn = true;
                chat.OnOpenerValueChanged(true);
            }
            foreach (var text in texts)
            {
                chat.InputField.text = text;
                chat.OnSendMessageClick();
                // Ten frames run after each send, before the next text is typed.
                RunFrames(10);
            }
        }

        /// <summary>
        /// A tap on a tab: the shown one turns off, the tapped one on, each telling its handler.
        /// </summary>
        private static void Tab(Toggle shown, Toggle tapped, Action<bool> handler)
        {
            // The shown tab goes off first, so only one tab is on at a time.
            shown.isOn = false;
            tapped.isOn = true;
            handler(true);
        }

        /// <summary>
        /// Invites the sender of the one global chat row with a message.
        /// </summary>
        private static void InviteFromGlobalChat()
        {
            Say();
            // Turning the clan tab off and the global one on makes Rows read the global list.
            Share.PrimaryScenes.Chat.OnClanChatTabValueChanged(false);
            Share.PrimaryScenes.Chat.OnGlobalChatTabValueChanged(true);
            RunUntil(() => Rows().Length == 1);
            Menu(Rows()[0].UserLabelScript).OnInviteButtonClick();
            Box().InputField.text = "join us";
            Box().OnAction();
        }

        private static ChatMessage[] Rows()
        {
            var chat = Share.PrimaryScenes.Chat;
            // Whichever list is shown: the global one while its panel is active, otherwise the
            // clan one.
            var content = chat.GlobalChat.activeSelf ? chat.GlobalMessagesContent : chat.ClanMessagesContent;
            return content.GetComponentsInChildren<ChatMessage>();
        }

        /// <summary>
        /// A player's profile, asked for from the server; returns its label once it shows them.
        /// </summary>
        private static UserLabelScript Profile(ObjectId user)
        {
            Share.PrimaryScenes.ShowUserInfo(user);
            Object.FindObjectOfType<UserInfoAndClanSearchPanel>().OnUserInfoTabValueChanged(true);
            // Waits until the panel shows this user, since the profile arrives from the server.
            Assert.True(RunUntil(() => Object.FindObjectOfType<UserInfoPanel>()?.User.GetUserId() == user));
            return Object.FindObjectOfType<UserInfoPanel>().User;
        }

        private static UserLabelMenuLayer Menu(UserLabelScript label)
        {
            // Clicking a label opens its menu layer, which is found afterwards.
            label.OnUserLabelClick();
            return Object.FindObjectOfType<UserLabelMenuLayer>();
        }

        private static MessageBoxLayer Box()
        {
            return Object.FindObjectOfType<MessageBoxLayer>();
        }

        /// <summary>
        /// The chat's Clans button; the search tab's toggle, switched on by the panel, shows it.
        /// </summary>
        private static void OpenClanSearch()
        {
            Share.PrimaryScenes.Chat.OnClansButton();
            Object.FindObjectOfType<UserInfoAndClanSearchPanel>().OnClanSearchTabValueChanged(true);
        }

        private static ClanSearchScript Search()
        {
            return Object.FindObjectOfType<ClanSearchScript>();
        }

        private static LeaderboardMemberScript[] ClanRows()
        {
            return Search().ScrollOptimizer.Content.GetComponentsInChildren<LeaderboardMemberScript>();
        }

        private static ClanInfoPanel Page()
        {
            return Object.FindObjectOfType<ClanInfoPanel>();
        }

        private static ClanMemberScript[] MemberRows()
        {
            // An empty array while no clan page exists, so row counts can be polled before the
            // page appears.
            return Page()?.ScrollOptimizer.Content.GetComponentsInChildren<ClanMemberScript>() ?? new ClanMemberScript[0];
        }

        private static ClanMemberScript OtherMember()
        {
            // The first row that is not the current player, which is the other member when there
            // are two.
            return MemberRows().First(r => r.UserLabelScript.GetUserId() != Share.User.Id);
        }

        /// <summary>
        /// The journal from the home screen, on its mail tab.
        /// </summary>
        private static void OpenMail()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnJournal();
            // The journal shows its defence tab first; Tab switches it to mail.
            Tab(Journal().DefenceButton, Journal().MailButton, Journal().OnMail);
        }

        private static JournalLayer Journal()
        {
            return Object.FindObjectOfType<JournalLayer>();
        }

        private static JournalClanInvitePanelElements[] Invitations()
        {
            return Journal().ScrollOptimizer.Content.GetComponentsInChildren<JournalClanInvitePanelElements>();
        }

        private static SelectionLayer SelectBunker()
        {
            var bunker = Share.City.Buildings.ClanBunker();
            // A tap on the bunker's position selects it and shows the selection layer with its
            // buttons.
            TapWorld(View.Model2View(bunker.Position));
            return Object.FindObjectOfType<SelectionLayer>();
        }

        private static bool Sees(string text)
        {
            // Waits up to 20 s for the text, where Shown checks the current frame only.
            return RunUntil(() => Shown(text));
        }

        /// <summary>
        /// A text anywhere on screen (a warning, a dialog, a row) that holds the given text.
        /// </summary>
        private static bool Shown(string text)
        {
            // Matches by containment and ignores activeInHierarchy, unlike HostJobs.Shows, which
            // needs the whole text on an active object.
            return Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text != null && t.text.Contains(text));
        }
    }
}
