/*
 * Picks one of four meshes for a MeshFilter from a stored rotation. Start applies the shared
 * static DefaultRotation unless UpdateEnvironment ran first. UpdateEnvironment applies R0 unless
 * the component is already initialised at the building's rotation. It implements
 * IBuildingEnvironment, so BuildingRotateTimerTest reaches it through GetComponentsInChildren.
 */
using Common.Geometry;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// Поворот нескольких Mesh в зависимости от поворота
    /// </summary>
    public class BuildingRotateShadow3 : MonoBehaviour, IBuildingEnvironment
    {
        /// <summary>
        /// Mesh на 0, 90, 180, 270
        /// </summary>
        public Mesh[] MeshByRotate;
        public MeshFilter ApplyTo;
        public static Rotation DefaultRotation;
        
        private Rotation _rotation;
        private bool _inited;

        public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null)
        {
            // The building's rotation only decides whether to skip; the applied rotation is always
            // R0.
            if (_inited && _rotation == building.Rotation)
            {
                return;
            }
            var i = Rotation.R0;

            {
                _rotation = i;
                UpdateMaterial();
            }
        }

        public void Start()
        {
            if (!_inited)
            {
                _rotation = DefaultRotation;
                UpdateMaterial();
            }
        }

        private void UpdateMaterial()
        {
            _inited = true;

            int mapId;

            // Counterclockwise order: R90 uses MeshByRotate[3], R180 uses [2], R270 uses [1], and
            // anything else uses [0].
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

            if (ApplyTo == null)
            {
                // Falls back to the filter on this object and keeps it for later calls.
                ApplyTo = GetComponent<MeshFilter>();
            }

            // MeshByRotate needs at least mapId + 1 entries; a null entry leaves the filter
            // without a mesh.
            ApplyTo.sharedMesh = MeshByRotate[mapId];
        }
    }
}
