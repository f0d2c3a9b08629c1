/*
 * Declares unit navigation queries: destination and bad-position checks, updates after building
 * removal, and debug map reads.
 */
using System.Collections.Generic;
using Common.Geometry;

namespace BelriNex.Model.Battle.pathf
{
    public interface IUnitNavigator
    {
        bool IsDestPoint(FVector y);

        bool IsBadPos(FVector v);
        void UpdateOnRemove(List<BattleBuilding> removedBuildings);
        int DebugMapValue(int x, int y);
    }
}
