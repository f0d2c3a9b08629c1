/*
 * Content types for leaderboard rows. The base carries only the row size, which a header row uses.
 * The derived type adds the member, the league type and the shown rank, all read-only once built.
 */
using BelriNex.Model;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class LeaderboardContentBase : IScrollItemContent
    {
        public LeaderboardContentBase(Vector2 size)
        {
            Size = size;
        }

        public Vector2 Size { get; private set; }
    }

    public class LeaderboardItemContent : LeaderboardContentBase
    {
        public LeaderboardItemContent(LeagueMember member, LeagueType league, int id,
            Vector2 size) : base(size)
        {
            Member = member;
            LeagueType = league;
            // LeaderboardScrollOptimizer passes a 1-based rank here: position in the rating-sorted
            // list plus one.
            Index = id;
        }

        public LeagueMember Member { get; private set; }
        public LeagueType LeagueType { get; private set; }
        public int Index { get; private set; }

        public override string ToString()
        {
            return string.Format("Member {0}, league {1}, id {2}, size {3}", Member, LeagueType, Index, Size);
        }
    }
}
