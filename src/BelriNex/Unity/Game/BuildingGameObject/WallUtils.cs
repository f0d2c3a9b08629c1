/*
 * Combines two NeighbourSide flag sets into a third. The second set decides which checks run and
 * supplies the supporting conditions, the first supplies the triggering flags, and the result
 * collects any of Up, Down, Left or Right. The single static method keeps no state, so calls need
 * no particular order.
 */
namespace BelriNex.Unity.Game.BuildingGameObject
{
    public static class WallUtils
    {
        /// <summary>
        /// Flags in bb can trigger a side directly; ww decides which blocks run and must also carry
        /// the extra flags named in the compound alternatives.
        /// </summary>
        public static BelriNex.Model.User.NeighbourSide CalcSmallIslands(BelriNex.Model.User.NeighbourSide bb, BelriNex.Model.User.NeighbourSide ww)
        {
            // Starts with no flags set, so if ww holds neither Left nor Down the result stays
            // empty.
            BelriNex.Model.User.NeighbourSide sides = default(BelriNex.Model.User.NeighbourSide);
            if ((ww & BelriNex.Model.User.NeighbourSide.Left) != 0)
            {
                // Down is added if any one of four alternatives holds; the third also needs ww to
                // lack Right. Example: bb holding only LeftDown1, with ww holding Left, Down and
                // Down1, gives Down.
                if ((bb & BelriNex.Model.User.NeighbourSide.Down1) != 0
                    || (bb & BelriNex.Model.User.NeighbourSide.LeftDownDown1) != 0 || ((bb & BelriNex.Model.User.NeighbourSide.RightDownDown1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftDown) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftDownDown1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Right) == 0) || ((bb & BelriNex.Model.User.NeighbourSide.LeftDown1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Down) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Down1) != 0))
                {
                    sides |= BelriNex.Model.User.NeighbourSide.Down;
                }
                if ((bb & BelriNex.Model.User.NeighbourSide.Up1) != 0
                    || (bb & BelriNex.Model.User.NeighbourSide.LeftUpUp1) != 0 || ((bb & BelriNex.Model.User.NeighbourSide.LeftUp1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Up) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Up1) != 0) || ((bb & BelriNex.Model.User.NeighbourSide.RightUpUp1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftUpUp1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftUp) != 0))
                {
                    sides |= BelriNex.Model.User.NeighbourSide.Up;
                }
            }
            // Checked separately from the Left block, so a ww holding both Left and Down can yield
            // all four sides.
            if ((ww & BelriNex.Model.User.NeighbourSide.Down) != 0)
            {
                if ((bb & BelriNex.Model.User.NeighbourSide.Right1) != 0
                    || (bb & BelriNex.Model.User.NeighbourSide.RightRightDown1) != 0 || ((bb & BelriNex.Model.User.NeighbourSide.RightRightUp1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.RightDown) != 0 && (ww & BelriNex.Model.User.NeighbourSide.RightRightDown1) != 0) || ((bb & BelriNex.Model.User.NeighbourSide.RightDown1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Right) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Right1) != 0))
                {
                    sides |= BelriNex.Model.User.NeighbourSide.Right;
                }
                if ((bb & BelriNex.Model.User.NeighbourSide.Left1) != 0
                    || (bb & BelriNex.Model.User.NeighbourSide.LeftLeftDown1) != 0 || ((bb & BelriNex.Model.User.NeighbourSide.LeftLeftUp1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftDown) != 0 && (ww & BelriNex.Model.User.NeighbourSide.LeftLeftDown1) != 0) || ((bb & BelriNex.Model.User.NeighbourSide.LeftDown1) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Left) != 0 && (ww & BelriNex.Model.User.NeighbourSide.Left1) != 0))
                {
                    sides |= BelriNex.Model.User.NeighbourSide.Left;
                }
            }
            return sides;
        }
    }
}
