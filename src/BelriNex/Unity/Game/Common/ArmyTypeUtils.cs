using BelriNex.Model.Battle;
using ArmyType = BelriNex.Unity.Game.Common.DebugBattle.ArmyType;

namespace BelriNex.Unity.Game.Common
{
    public static class ArmyTypeUtils
    {
        public static bool IsRobot(ArmyType type)
        {
            return type == ArmyType.Robot || type == ArmyType.RobotWave2 || type == ArmyType.RobotWave2Repeat;
        }

        /// <summary>
        /// The second robot wave is strong the first time and weak when repeated; other armies
        /// get no fake setting.
        /// </summary>
        public static FakeSetting FakeSetting(ArmyType type)
        {
            switch (type)
            {
                case ArmyType.RobotWave2:
                    return Model.Battle.FakeSetting.StrongBot;
                case ArmyType.RobotWave2Repeat:
                    return Model.Battle.FakeSetting.WeakBot;
                default:
                    return Model.Battle.FakeSetting.None;
            }
        }
    }
}
