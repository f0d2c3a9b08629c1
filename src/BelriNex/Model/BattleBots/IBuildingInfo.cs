/*
 * Two internal interfaces: a read-only view of one building's id, hit points, kinds, position and
 * size, and a set that looks a building up by id and also exposes an Empty entry.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots
{
    interface IBuildingInfo
    {
        int Id { get; }
        int HitPoints { get; }
        SpecialBuilding Building { get; }
        SpecialBuilding NextBuildingType { get; }

        FVector Position { get; }
        FSize Size { get; }
    }

    interface IBuildingSet
    {
        IBuildingInfo GetBuildingInfo(int id);
        IBuildingInfo Empty { get; }
    }
}
