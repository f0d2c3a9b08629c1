/*
 * Shows exactly one child cover object under a building, chosen by a stored rotation, and hides
 * the rest. Start applies the shared static DefaultRotation unless UpdateEnvironment ran first.
 * UpdateEnvironment returns early when already initialised at the building's rotation and
 * otherwise applies R0. UpdateState maps the rotation to an index and toggles the children.
 */
using Common.Geometry;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// Поворот нескольких моделей-покрытий под здание
    /// </summary>
    public class BuildingRotateShadowSubmesh : MonoBehaviour
    {
        /// <summary>
        /// Дочерние объекты с покрытиями под здание, включить нужный в зависимости от поворота
        /// </summary>
        public GameObject[] MeshByRotate;
        public static Rotation DefaultRotation;

        private Rotation _rotation;
        private bool _inited;

        public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null)
        {
            if (_inited && _rotation == building.Rotation)
            {
                return;
            }
            var i = Rotation.R0;

            {
                _rotation = i;
                UpdateState();
            }
        }

        public void Start()
        {
            if (!_inited)
            {
                _rotation = DefaultRotation;
                UpdateState();
            }
        }

        private void UpdateState()
        {
            _inited = true;

            int mapId;

            // Same counterclockwise mapping: R90 gives 3, R180 gives 2, R270 gives 1, and anything
            // else gives 0.
            switch (_rotation)
            {
                case Rotation.R90:
                    mapId = 3;
                    break;
                case Rotation.R180:
                    mapId = 2;
                    break;
                case Rotation.R270:
                    mapId = 1;
                    break;
                default:
                    mapId = 0;
                    break;
            }

            // Every entry is toggled, so an array shorter than mapId + 1 ends with all covers
            // hidden; two entries with R90 (index 3) hide both. Each entry must be non-null.
            for (int i = 0; i < MeshByRotate.Length; i++)
            {
                MeshByRotate[i].SetActive(i == mapId);
            }
        }
    }
}
