/*
 * Holds neighbourhood data for one building: side values for adjacent walls, big buildings and
 * small islands, a component container, and a list of neighbouring NeighborInfo entries keyed by
 * side. Only code in this assembly can set the building and side properties; the container is
 * fixed at construction.
 */
using System.Collections.Generic;
using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class NeighborInfo
    {
        public IBuilding Building { get; internal set; }
        public NeighbourSide NeighbourWalls { get; internal set; }
        public NeighbourSide NeighbourBigBuildings { get; internal set; }
        public NeighbourSide SmallIslands { get; internal set; }
        public readonly Container<IComponent> Container;
        /// <summary>
        /// Starts with room for eight pairs and grows if more are added.
        /// </summary>
        public readonly List<KeyValuePair<NeighbourSide, NeighborInfo>> NeighborsData = new List<KeyValuePair<NeighbourSide, NeighborInfo>>(8);

        public NeighborInfo(IBuilding building, Container<IComponent> container)
        {
            Building = building;
            Container = container;
        }

        public override string ToString()
        {
            return string.Format("[NeighborInfo Building: {0}, NeighbourWalls: {1}, NeighbourBigBuildings: {2}, SmallIslands: {3}]", Building, NeighbourWalls, NeighbourBigBuildings, SmallIslands);
        }
    }
}
