using Common.Geometry;

namespace BelriNex.Unity.Game.Ui.Battle
{
    /// <summary>
    /// Places of the tutorial battles: where the hand shows the player to drop troops, one entry
    /// per tutorial battle level (level 1 reads entry 0).
    /// </summary>
    public static class ConfigTutorial
    {
        public static readonly FVector[] TutorialBattleHand =
        {
            new FVector(8, 22),
            new FVector(8, 30),
        };
    }
}
