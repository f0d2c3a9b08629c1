/*
 * Declares a congratulation record carrying a type plus building, quest and achievement fields,
 * and the type enum itself; a default record has Type set to Undefined.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
    public struct CongratulationItem
    {
        public CongratulationType Type;
        public Building Building;
        public int BuildingLevel;
        public int QuestId;
        public AchievementId AchievementId;
        public int AchievementLevel;
    }

    public enum CongratulationType
    {
        Undefined,
        BuildingConstructed,
        QuestCompleted,
        AchievementCompleted,
    }
}
