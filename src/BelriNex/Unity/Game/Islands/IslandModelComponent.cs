/*
 * Attaches an island model to a building that is wider than one cell. The island variant is chosen
 * deterministically from the building position, so the same building keeps the same island.
 * UpdateModel repositions the model and asks its IBuildingEnvironment components to refresh
 * against the current neighbours. The battle calls go to every matching component on the model.
 * Death notifies the model and each neighbour's container, passing the side as seen from the
 * neighbour.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Islands
{
    public class IslandModelComponent : ObjectComponent, IComponentForCityObject, IComponentForBuilding, IHomeRestore, IShowDeath, IShowDestroyed
    {
        private bool _death;

        public IslandModelComponent(IBuilding building) : base("Island for " + building, null)
        {
            Building = building;
        }

        #region IHomeRestore

        public IBuilding Building { get; set; }
        public NeighborInfo Neighbors { get; set; }

        /// <summary>
        /// One-way: only the first true triggers DoDeath; later true values and any false value are
        /// ignored.
        /// </summary>
        public bool Death
        {
            get { return _death; }
            set
            {
                if(value && !_death)
                {
                    _death = true;
                    DoDeath();
                }
            }
        }

        #endregion

        public bool NeedDestroyContainer
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null when the building gets no island, such as a width of 1 or less, or a trap.
        /// </summary>
        public static IslandModelComponent Create(IBuilding building)
        {
            var islandPrefab = GetIslandPrefab(building);
            if(islandPrefab == null) return null;
            return new IslandModelComponent(building);
        }

        public void UpdateModel()
        {
            // Does nothing until both the building and the root object exist.
            if(Building == null || Root == null) return;
            Source = GetIslandPrefab(Building);
            Root.transform.position = View.Model2View(Building.Position);
            if(Model != null)
            {
                // Neighbors may be null here; each environment component decides what to do with
                // that.
                var envs = Model.GetComponents<IBuildingEnvironment>();
                foreach(var env in envs)
                {
                    env.UpdateEnvironment(Building, Neighbors);
                }
            }
        }

        /// <summary>
        /// Gives a deterministic non-negative index from a position, used modulo the number of
        /// variants. Example: X = 6, Y = 2 gives 16.6 + 2 = 18.6, which rounds to 19; with three
        /// variants, 19 % 3 = 1.
        /// </summary>
        public static int GetRandomIslandIndex(global::Common.Geometry.FVector r)
        {
            return Mathf.Abs(Mathf.RoundToInt(r.Y.ToFloat() * 8.3f + r.X.ToFloat() / 3f));
        }

        public void PrepareForBattle()
        {
            if(Model == null) return;
            foreach(var destroyed in Model.GetComponents<IShowDestroyed>())
            {
                destroyed.PrepareForBattle();
            }
        }

        public void SetDestroyedPercent(int percent)
        {
            if(Model == null) return;
            foreach(var destroyed in Model.GetComponents<IShowDestroyed>())
            {
                destroyed.SetDestroyedPercent(percent);
            }
        }

        public void NeighborDropDown(NeighbourSide side)
        {
            if(Model == null) return;
            foreach(var destroyed in Model.GetComponents<IShowDestroyed>())
            {
                destroyed.NeighborDropDown(side);
            }
        }

        public void SetRuined(bool ruined)
        {
            if(Model == null) return;
            foreach(var restore in Model.GetComponents<IHomeRestore>())
            {
                restore.SetRuined(ruined);
            }
        }

        private void DoDeath()
        {
            if(Model != null)
            {
                foreach(var showDeath in Model.GetComponents<IShowDeath>())
                {
                    showDeath.Death = true;
                }
            }
            if(Neighbors != null)
            {
                var neighborsData = Neighbors.NeighborsData;
                for(var i = 0; i < neighborsData.Count; i++)
                {
                    var neighbor = neighborsData[i];
                    // Each neighbour is told which of its own sides faces this island, so it drops
                    // pieces on that side.
                    var oppositeSide = BuildingExtensions.OppositeSide(neighbor.Key);
                    foreach(var destroyed in neighbor.Value.Container.AllOf<IShowDestroyed>())
                    {
                        destroyed.NeighborDropDown(oppositeSide);
                    }
                }
            }
        }

        private static GameObject GetIslandPrefab(IBuilding building)
        {
            var size = building.Description.Width.IntValue;
            // Traps and buildings one cell wide or less get no island. Ships get a fixed hangar
            // island, and every other building gets a variant chosen by size.
            if(size <= 1 || building.Description.SpecialType == SpecialBuilding.Trap) return null;
            if(building.Description.SpecialType == SpecialBuilding.Ship)
                return Share.PrefabLinks.Buildings.IslandAngar;
            var islands = Share.PrefabLinks.GetIslandsBySize(size);
            if(islands != null && islands.Length > 0)
            {
                var index = GetRandomIslandIndex(building.Position) % islands.Length;
                return islands[index];
            }
            Debug.LogWarningFormat("Undefined island for size: {0}", size);
            return null;
        }
    }
}
