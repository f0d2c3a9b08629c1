using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Host
{
    public static partial class StartScene
    {
        /// <summary>
        /// Chat, clans, ratings and other players: the lists with their rows, the tab texts and the
        /// parts those screens look up below what the placeholders fill.
        /// </summary>
        static partial void LinkSocial(PrefabLinks links)
        {
            var layers = links.UiLayerPrefabs;
            // Report and Mute show only for rows of the global chat, known by their content's tag.
            Layer<ChatLayer>(layers).GlobalMessagesContent.tag = "GlobalChatMessages";
            AddPart(Layer<UserLabelMenuLayer>(layers).Source.gameObject, "Arrow", typeof(RectTransform));

            var create = Layer<CreateClanLayer>(layers);
            create.ListButtonPrefab = UiPrefab<ClanIconChooserButtonScript>();
            foreach (var list in new[] {create.Colors, create.Patterns, create.Shapes})
                InScrollView(list);

            var info = Layer<InfoAndRatingsLayer>(layers);
            var search = info.UserInfoAndClanSearchPanel;
            foreach (var tab in new[] {search.UserInfoTab, search.ClanSearchTab})
                AddParts(tab.gameObject, "Active", typeof(TextMeshProUGUI), "Inactive", typeof(TextMeshProUGUI));
            List(search.ClanSearchScript.ScrollOptimizer, UiPrefab<LeaderboardMemberScript>());
            var player = search.UserInfoPanel;
            foreach (var part in new[] {"User", "RatingLeagueIcon", "BestRatingLeagueIcon"})
                Filled(player, part);
            player.AchievementPanelPrefab = UiPrefab<AchievementPanel>();
            AddPart(info.ClanInfoPanel.ClanAffiliationButton, "Text", typeof(TextMeshProUGUI));
            List(info.ClanInfoPanel.ScrollOptimizer, UiPrefab<ClanMemberScript>());
            // Donations list the units as production panels; the army screens' own panel, when
            // they give one, serves as well.
            if (links.UnitProductionPanelPrefab.GetComponent<WeaponPanelScript>() == null)
                links.UnitProductionPanelPrefab = links.UnitPanelWithHeaderPrefab;
            var board = info.LeaderboardPanel;
            List(board.TopPlayersScrollOptimizer, UiPrefab<LeaderboardMemberScript>());
            List(board.TopClansScrollOptimizer, UiPrefab<LeaderboardMemberScript>());
            List(board.MyLeaguePanel.MyLeagueScrollOptimizer, UiPrefab<LeaderboardMemberScript>());
            List(board.FriendsListScrollOptimizer, UiPrefab<SocialFriendScript>());
        }

        /// <summary>
        /// A scroll list: a ScrollRect on the list's object, its content a child, and the row prefab.
        /// </summary>
        private static void List(Component list, GameObject row)
        {
            var scroll = list.gameObject.AddComponent<ScrollRect>();
            scroll.content = (RectTransform)AddPart(list.gameObject, "Content", typeof(RectTransform)).transform;
            list.GetType().GetField("ScrollRect").SetValue(list, scroll);
            list.GetType().GetField("Prefab").SetValue(list, row);
        }

        /// <summary>
        /// Replaces a part that lies deeper than the placeholder fills by a filled one of its own.
        /// </summary>
        private static void Filled(Component owner, string field)
        {
            var info = owner.GetType().GetField(field);
            info.SetValue(owner, AddPart(owner.gameObject, field, info.FieldType).GetComponent(info.FieldType));
        }

        /// <summary>
        /// Puts a list of buttons inside a scroll view's viewport, two levels below its ScrollRect.
        /// </summary>
        private static void InScrollView(Transform list)
        {
            var scroll = AddPart(list.parent.gameObject, list.name + "Scroll", typeof(ScrollRect));
            var viewport = AddPart(scroll, "Viewport", typeof(RectTransform));
            list.SetParent(viewport.transform, false);
            scroll.GetComponent<ScrollRect>().content = (RectTransform)list;
        }
    }
}
