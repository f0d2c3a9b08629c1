/*
 * Drives a leaderboard window with four toggle tabs: the player's own league, top players, top
 * clans and friends. Switching a tab off hides and clears its list. Switching one on shows a
 * loading overlay and then either asks the league client for data or loads the friend list. League
 * data comes back through one LeagueReceived handler, which is subscribed on the first FillPanel.
 * The data is shown only if it matches the tab that is on when it arrives. Friends are resolved to
 * user ids before they reach their scroll list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using UnityEngine.UI;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using Utils = Unity.Utils.Utils;
using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game.Ui
{
	public class LeaderboardPanel : WindowContentPanel
	{
		/// <summary>
		/// Maps each league response type to the tab that shows it. LeagueReceived looks the
		/// incoming type up here and compares the result with the active tab.
		/// </summary>
		static readonly Dictionary<LeagueType, Tab> _league2Tab = new Dictionary<LeagueType, Tab> {
			{ LeagueType.ClanTop,Tab.TopClans },
			{ LeagueType.Regular,Tab.MyLeague },
			{ LeagueType.Top,Tab.TopPlayers },
		};

		public Toggle MyLeagueTab, TopPlayersTab, TopClansTab, FriendsTab;
		public MyLeagueTabScript MyLeaguePanel;

		public GameObject TopPlayersPanel;
		public LeaderboardScrollOptimizer TopPlayersScrollOptimizer;
		public GameObject TopClansPanel;
		public LeaderboardScrollOptimizer TopClansScrollOptimizer;

		public GameObject FriendsPanel;
		public GameObject LinkAccount;

		public GameObject FriendsList;
		public GameObject FriendsListTopPanel;
		public SocialFriendsScrollOptimizer FriendsListScrollOptimizer;
		public GameObject NoFriendsText;
		public GameObject LoadingContentPanel;

		[HideInInspector]public GameObject MainWindowBackground;

		/// <summary>
		/// Guards the one-time setup in FillPanel, so the LeagueReceived handler is subscribed and
		/// the scroll lists are initialised only once per instance.
		/// </summary>
		bool _firstOpening = true;
		readonly List<SocialFriendWithUserId> _friendsList = new List<SocialFriendWithUserId>();
		readonly SocialFriends _friends = new SocialFriends();

		public override bool HasTabs => true;

		LeaderboardPanel() : base(PanelType.Leaderboard)
		{
		}

		public override void FillPanel(ObjectId id, int activeTab = -1)
		{
			if (_firstOpening)
			{
				Header = "Leaderboard.Leaderboard".Lang();
				Share.Client.League.LeagueReceived += LeagueReceived;
				TopPlayersScrollOptimizer.Init();
				TopClansScrollOptimizer.Init();
				MyLeaguePanel.MyLeagueScrollOptimizer.Init();
				FriendsListScrollOptimizer.Init();
				_firstOpening = false;
			}
			InitTabs();
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Resets the panel to My League on every open. The other tabs are turned off and their
		/// handlers are called directly, because assigning false to a toggle that is already off
		/// raises no change. For the same reason, if My League is already on, its handler is called
		/// by hand.
		/// </summary>
		void InitTabs()
		{
			TopPlayersTab.isOn = false;
			OnTopPlayersTabChanged(false);
			
			TopClansTab.isOn = false;
			OnTopClansTabChanged(false);

			FriendsTab.isOn = false;
			OnFriendsTabChanged(false);

			if (MyLeagueTab.isOn)
				OnMyLeagueTabChanged(true);
			else
				MyLeagueTab.isOn = true;
		}

		void LeagueReceived(LeagueType leagueType, long country, League league)
		{
			// The response is dropped unless its tab is the one currently on. GetActiveTab returns
			// None while the panel is hidden, so responses that arrive after closing or after a
			// tab switch are ignored.
			if (_league2Tab[leagueType] != GetActiveTab()) return;

			GameObject panel;
			switch (leagueType)
			{
				case LeagueType.Regular:
					panel = MyLeaguePanel.gameObject;
					MyLeaguePanel.ShowMyLeague(league);
					break;
				case LeagueType.Top:
					panel = TopPlayersPanel;
					TopPlayersScrollOptimizer.SetItems(league.ToList(), leagueType);
					break;
				case LeagueType.ClanTop:
					panel = TopClansPanel;
					TopClansScrollOptimizer.SetItems(league.ToList(), leagueType);
					break;
				default:
					panel = MyLeaguePanel.gameObject;
					break;
			}
			panel.SetActive(true);
			LoadingContentPanel.SetActive(false);
		}

		public override void RestoreFromContext(WindowContext windowContext)
		{
			gameObject.SetActive(true);
		}

		public override WindowContext GetContext()
		{
			return default(WindowContext);
		}

		#region panels control

		public void OnMyLeagueTabChanged(bool value)
		{
			Utils.ChangeTabView(MyLeagueTab, value);
			if (value)
			{
				LoadingContentPanel.SetActive(true);
				MyLeaguePanel.Set();
				// If Set leaves the inner league panel inactive, the overlay is dropped at once.
				// Otherwise it stays until a Regular response reaches LeagueReceived.
				if (!MyLeaguePanel.MyLeaguePanel.activeSelf)
					LoadingContentPanel.SetActive(false);
			} else
			{
				MyLeaguePanel.gameObject.SetActive(false);
				MyLeaguePanel.MyLeagueScrollOptimizer.SetItems(null);
			}
			MainWindowBackground.SetActive(value && MyLeaguePanel.LeagueChangedPanel.activeSelf);
		}

		public void OnTopPlayersTabChanged(bool value)
		{
			Utils.ChangeTabView(TopPlayersTab, value);
			if (value)
			{
				LoadingContentPanel.SetActive(true);
				Share.Client.League.RequestTop(0);
			} else
			{
				TopPlayersPanel.SetActive(false);
				TopPlayersScrollOptimizer.SetItems(null);
			}
		}

		public void OnTopClansTabChanged(bool value)
		{
			Utils.ChangeTabView(TopClansTab, value);
			if (value)
			{
				LoadingContentPanel.SetActive(true);
				Share.Client.League.RequestClanTop(0);
			} else
			{
				TopClansPanel.SetActive(false);
				TopClansScrollOptimizer.SetItems(null);
			}
		}

		public void OnFriendsTabChanged(bool value)
		{
			Utils.ChangeTabView(FriendsTab, value);

			bool socialLinked = _friends.IsSocialLinked();
			// The link prompt appears only when the tab is on and no account is linked, and
			// FriendsPanel follows it. When an account is linked, both start hidden and
			// FriendsPanel is shown later by UpdateFriendsList or FillFriendsList.
			LinkAccount.SetActive(value && !socialLinked);
			FriendsPanel.SetActive(LinkAccount.activeSelf);
			
			FriendsList.SetActive(!FriendsPanel.activeSelf);
			FriendsListTopPanel.SetActive((Share.Socnet != null && Share.Socnet.CanInviteFriend) || FacebookAdapter.Enabled);
			NoFriendsText.SetActive(false);

			if (value && socialLinked)
			{
				LoadingContentPanel.SetActive(true);
				_friends.LoadMyFriends(OnFrinedsLoaded);
				// Friends that are already cached are shown straight away. The callback passed
				// above leads to UpdateFriendsList again whenever it is invoked.
				if(_friends.HaveFriends)
					UpdateFriendsList();
			} else
				FriendsListScrollOptimizer.SetItems(null);
		}

		public void OnLinkAccountButtonClick()
		{
			Debug.Log("OnLinkAccount");

			FacebookAdapter.InviteFriend((Action<bool>)OnFacebookInvite);

		}

		void OnFacebookInvite(bool success)
		{
			Debug.Log("OnFacebookInvite.success="+success);
		}

		public void OnInviteFriendsButtonClick()
		{
			Debug.Log("OnInviteFriends");
			if (Share.Socnet != null)
			Share.Socnet.DoInviteFriend(null);
		}

		#endregion

		void OnFrinedsLoaded()
		{
			UpdateFriendsList();
		}

		void UpdateFriendsList()
		{
			// Loading callbacks can arrive after the user has left the Friends tab, and nothing is
			// changed then.
			if (!FriendsTab.isOn)
				return;
			if (!_friends.HaveFriends)
			{
				NoFriendsText.SetActive(true);
				FriendsPanel.SetActive(true);
				LoadingContentPanel.SetActive(false);
			} else
			{
				NoFriendsText.SetActive(false);
				FillFriendsList(_friends.MyFriendsInApp);
			}
		}

		void FillFriendsList(SocialFriend[] friends)
		{
			_friendsList.Clear();
			for (var index = 0; index < friends.Length; index++)
			{
				var friend = friends[index];
				var id = _friends.GetIdMyFriend(friend.SocialId);
				// Friends whose social id maps to ObjectId.Bad are skipped, so the list can be
				// shorter than the input array.
				if (id != ObjectId.Bad)
					_friendsList.Add(new SocialFriendWithUserId
					{
						SocialFriend = friend,
						UserId = id
					});
			}
			FriendsListScrollOptimizer.SetItems(_friendsList);
			LoadingContentPanel.SetActive(false);
			FriendsPanel.SetActive(true);
		}

		/// <summary>
		/// Returns the first tab that is on, or None if the panel is inactive in the hierarchy or
		/// no toggle is on.
		/// </summary>
		Tab GetActiveTab()
		{
			if (!gameObject.activeInHierarchy)
				return Tab.None;
			if (MyLeagueTab.isOn) return Tab.MyLeague;
			if (TopPlayersTab.isOn) return Tab.TopPlayers;
			if (TopClansTab.isOn) return Tab.TopClans;
			if (FriendsTab.isOn) return Tab.Friends;
			return Tab.None;
		}

		enum Tab
		{
			None = 0,
			MyLeague,
			TopPlayers,
			TopClans,
			Friends
		}

		/// <summary>
		/// Offers the same members the panel calls on its friends source. It always reports a
		/// linked account and builds friends from the top-players league.
		/// </summary>
		class SocialFriendsDebug
		{
			public SocialFriend[] MyFriendsInApp { get; private set; }
			public bool HaveFriends { get { return MyFriendsInApp != null && MyFriendsInApp.Length > 0; } }
			public bool FriendsLoaded { get; private set; }

			public bool IsSocialLinked() { return true; }

			Action _onFirendsLoaded;
			List<LeagueMember> _topPlayers;

			public void LoadMyFriends(Action onFirendsLoaded)
			{
				_onFirendsLoaded = onFirendsLoaded;
				// The callback is stored before this check, so a later call replaces it. Once
				// loading has finished, the callback is not invoked again, and the caller checks
				// HaveFriends instead.
				if (!IsSocialLinked() || FriendsLoaded)
					return;
				Share.Client.League.LeagueReceived += OnLeagueReceived;
				Share.Client.League.RequestTop(0);
			}

			/// <summary>
			/// Social ids are the string form of positions in the top list, so "3" returns the id
			/// of _topPlayers[3]. This works only after OnLeagueReceived has run.
			/// </summary>
			public ObjectId GetIdMyFriend(string socialId)
			{
				return _topPlayers[int.Parse(socialId)].Id;
			}

			void OnLeagueReceived(LeagueType type, long country, League league)
			{
				if (type != LeagueType.Top) return;
				_topPlayers = league.ToList();
				MyFriendsInApp = DebugFriendsListGenerator(league);
				FriendsLoaded = true;
				if(_onFirendsLoaded != null)
				_onFirendsLoaded();
				Share.Client.League.LeagueReceived -= OnLeagueReceived;
			}

			SocialFriend[] DebugFriendsListGenerator(League topPlayers)
			{
				// Caps the list at 10 entries: a 25-member league yields social ids "0" to "9",
				// and a 4-member league yields "0" to "3".
				SocialFriend[] friends = new SocialFriend[Math.Min(topPlayers.Count, 10)];
				for (int i = 0; i < friends.Length; i++)
				{
					friends[i] = new SocialFriend(SocnetPlatform.Vkontakte, i.ToString(), "SomeName", "SomeLastName", "https://cdn1.iconfinder.com/data/icons/social-web-icons/154/vk-vkontakte-logo-logotype-128.png");
				}
				return friends;
			}
		}
	}
}
