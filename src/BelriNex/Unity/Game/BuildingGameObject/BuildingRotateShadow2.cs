/*
 * Swaps the lightmap texture on one or more mesh renderers according to a stored rotation. Start
 * applies the static DefaultRotation unless UpdateEnvironment has already run. UpdateEnvironment
 * does nothing when already initialised at the building's rotation; otherwise it applies R0. Both
 * paths go through UpdateMaterial, which maps the rotation to an index into Lightmaps.
 */
using Common.Geometry;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// Поворот нескольких лайтмап в зависимости от поворота
    /// </summary>
    public class BuildingRotateShadow2 : MonoBehaviour
    {
        /// <summary>
        /// Лайтмапа на 0, 90, 180, 270
        /// </summary>
        [Header("Лайтмапы поворота против часовой стрелки")]
        public Texture[] Lightmaps;
        /// <summary>
        /// Shared by every instance and read only in Start.
        /// </summary>
        public static Rotation DefaultRotation;
        public MeshRenderer[] ApplyTo;

        private Rotation _rotation;
        private bool _inited;

        public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null)
        {
            // Building.Rotation is only compared here; the rotation stored below is R0 whatever
            // the building reports.
            if (_inited && _rotation == building.Rotation)
            {
                return;
            }
            var i = Rotation.R0; // реакция на поворот выключена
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
            // Set before any early exit, so Start will not reapply DefaultRotation even when no
            // lightmap is found.
            _inited = true;
        
            int mapId;
        
            // Lightmaps run counterclockwise, so R90 picks index 3 and R270 picks index 1; any
            // other value, R0 included, picks 0.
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
        
            if (ApplyTo == null || ApplyTo.Length == 0)
            {
                // The renderer is kept in the field, so later calls reuse it.
                ApplyTo = new MeshRenderer[] {GetComponent<MeshRenderer>()};
            }
        
            // Lightmaps needs at least mapId + 1 entries.
            var map = Lightmaps[mapId];
            // A null slot leaves the renderers' current lightmap in place.
            if (map == null)
            {
                return;
            }
        
            MaterialUtils.ChangeLightmap(ApplyTo, map);
        }
    }
}
