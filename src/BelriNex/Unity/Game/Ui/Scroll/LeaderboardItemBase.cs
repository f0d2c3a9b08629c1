/*
 * Base type for leaderboard rows; its empty ApplyContent lets a header row hold plain content.
 */
namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class LeaderboardItemBase : RealScrollItem<LeaderboardContentBase>
    {
        protected override void ApplyContent()
        {
        }
    }
}
