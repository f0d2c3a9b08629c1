/*
 * Fills a leaderboard list: an optional header row first, then members sorted by rating from high
 * to low, each with a 1-based rank and one shared size. Member rows come from the pooled Prefab
 * and are recycled through a stack. The header is a single existing object that is handed out
 * again when asked for. The list also records which member belongs to the current user or clan, as
 * the scroll target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class LeaderboardScrollOptimizer : VerticalScrollOptimizer<LeaderboardContentBase, LeaderboardItemBase>
    {
        public GameObject Prefab;
        public bool SizeFromPrefab;

        /// <summary>
        /// Used as the row size when UseRawSize is true, and as the fallback passed to ItemSize
        /// otherwise.
        /// </summary>
        [HidableField("UseRawSize")]
        public Vector2 RawSize = new Vector2(825, 60);

        public LeaderboardItemBase Header;

        [HidableField("HasHeader")]
        public Vector2 HeaderSize;

        /// <summary>
        /// Created in Init only when Header is set; SetItems then puts it first in the list.
        /// </summary>
        private LeaderboardContentBase _headerContent;
        /// <summary>
        /// Holds the header while it is hidden, and is cleared when the header is handed out again.
        /// </summary>
        private LeaderboardItemBase _unusedHeader;

        private readonly SimpleStack<LeaderboardMemberScript> _unusedElements =
            new SimpleStack<LeaderboardMemberScript>(4)
            ;

        public bool UseRawSize
        {
            get { return Prefab == null || !SizeFromPrefab; }
        }

        public bool HasHeader
        {
            get { return Header != null; }
        }

        public override void Init()
        {
            if (Inited)
                return;

            base.Init();

            Share.Pools.UiPool.CreatePool(Prefab, 8);

            if (Header != null)
            {
                _headerContent = new LeaderboardContentBase(HeaderSize);
                Header.Init();
            }
        }

        public void SetItems(List<LeagueMember> items, LeagueType leagueType)
        {
            var list = new List<LeaderboardContentBase>();

            if (_headerContent != null)
                list.Add(_headerContent);

            // -1 means no scroll target.
            ItemIdToScroll = -1;

            if (items != null)
            {
                // Sorts the caller's list in place, and the ranks follow this order.
                items.Sort((member1, member2) => member2.Rating.CompareTo(member1.Rating));

                var size = UseRawSize ? RawSize : ItemSize(Prefab, RawSize);

                for (var i = 0; i < items.Count; i++)
                {
                    var member = items[i];

                    list.Add(new LeaderboardItemContent(member, leagueType, i + 1, size));

                    // Matches either the user's id or the user's clan id. The stored value is the
                    // zero-based position in items, and the last match wins.
                    if (member.Id == Share.User.Id || member.Id == Share.User.Clan)
                        ItemIdToScroll = i;
                }
            }

            SetContent(list, leagueType.ToString());
        }

        protected override LeaderboardItemBase GetNewEntry()
        {
            return GetNewEntry(Prefab, 1);
        }

        /// <summary>
        /// Member content gets a recycled or new member row; any other content gets the single
        /// Header object.
        /// </summary>
        protected override LeaderboardItemBase GetNewEntry(LeaderboardContentBase item)
        {
            if (item is LeaderboardItemContent)
                return _unusedElements.Count <= 0
                    ? GetNewEntry()
                    : _unusedElements.Pop();

            _unusedHeader = null;
            return Header;
        }

        /// <summary>
        /// With disable false the row is stored for reuse but left active.
        /// </summary>
        protected override void HideEntry(LeaderboardItemBase item, bool disable = true)
        {
            if (item is LeaderboardMemberScript)
                _unusedElements.Push((LeaderboardMemberScript) item);
            else
                _unusedHeader = item;

            if (disable)
                item.GameObject.SetActive(false);
        }

        protected override IEnumerable<LeaderboardItemBase> HiddenEntries()
        {
            if (_unusedHeader != null)
                yield return _unusedHeader;

            foreach (var item in _unusedElements)
                yield return item;
        }
    }
}
