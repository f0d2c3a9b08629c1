/*
 * Ties an obstacle description to a city object and builds its scene view. Each constructor stores
 * the data and calls UpdateModel, which picks a prefab by the description's name and width, moves
 * the root to the view position of the city object, and then adjusts the loaded model. The
 * obstacle-based constructor chains to the general one, passing the obstacle itself as the city
 * object.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class ObstacleModelComponent : ObjectComponentWithDeath, IComponentForCityObject
    {
        public readonly Obstacle Obstacle;
        private readonly bool _forBattle;

        public ObstacleModelComponent(Obstacle obstacle, bool forBattle = false, bool forPve = false)
            : this(obstacle, obstacle.Description, forBattle, forPve)
        {
            // This is assigned only after the chained constructor returns, so Obstacle is still
            // null while UpdateModel runs during construction.
            Obstacle = obstacle;
        }

        public ObstacleModelComponent(ICityObject cityObject, ObstacleDescription description, bool forBattle = false, bool forPve = false)
            : base("[Obstacle " + cityObject + "]", null)
        {
            _forBattle = forBattle;
            Description = description;
            CityObject = cityObject;
            UpdateModel();
        }

        public ObstacleDescription Description { get; private set; }
        public ICityObject CityObject { get; set; }

        public bool IsGrave
        {
            get { return Description.Id == 1; }
        }

        public void UpdateModel()
        {
            // Positioning and the prefab lookup need both values, so until a Root exists this call
            // does nothing and must be repeated later.
            if (CityObject == null || Root == null)
            {
                return;
            }

            Source = Share.PrefabLinks.Buildings.GetObstaclePrefab(Description.Name, Description.Width.ToInt());
            UpdatePosition();

            if (Model != null)
            {
                if (_forBattle)
                {
                    // In battle, only the first collider found among the model's children is
                    // turned off, by deactivating its whole game object.
                    var modelCollider = Model.GetComponentInChildren<Collider>();
                    if (modelCollider != null)
                    {
                        modelCollider.gameObject.SetActive(false);
                    }
                }

                // Each environment component in the model is refreshed with this city object and a
                // null second argument.
                var envs = Model.GetComponentsInChildren<IBuildingEnvironment>();
                foreach (var env in envs)
                {
                    env.UpdateEnvironment(CityObject, null);
                }
            }
        }

        private void UpdatePosition()
        {
            var root = Root.transform;
            root.position = View.Model2View(CityObject.Position);
        }
    }
}
