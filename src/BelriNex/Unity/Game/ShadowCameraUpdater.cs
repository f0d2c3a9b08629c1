/*
 * Fits an orthographic shadow camera, every frame, to the patch of ground the main camera can see.
 * LateUpdate casts a ray through each of the four viewport corners onto CameraUtils.Plane and
 * takes the x/z bounding box of the hit points. When NeighborsController.LastBaseRect is set, the
 * box is clamped to it. Only when the box differs from the previous frame is it published as the
 * global shader vector _gShadowProjBoundaries and the shadow camera recentred and resized to cover
 * it. Both cameras are looked up lazily, on the first frame where Camera.main exists.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    [RequireComponent(typeof(Camera))]
    public class ShadowCameraUpdater : MonoBehaviour
    {
        private Camera _shadowCam;
        private Camera _mainCam;
        /// <summary>
        /// The last box sent to shaders, laid out as (minX, minZ, maxX, maxZ). Comparing against it
        /// skips the shader and camera updates while the view is still.
        /// </summary>
        private Vector4 _lastProjectionBoundaries;
        /// <summary>
        /// The shadow camera's height, read once at setup. Later updates move only x and z.
        /// </summary>
        private float _shadowCamY;

        /// <summary>
        /// Corners of the viewport, in viewport coordinates from (0,0) to (1,1), that span the main
        /// camera's view.
        /// </summary>
        private static readonly Vector3[] ViewportPoints = {
            new Vector3(0, 0),
            new Vector3(1, 0),
            new Vector3(0, 1),
            new Vector3(1, 1)
        };

        public void LateUpdate()
        {
            // Setup is retried every frame until a main camera exists. Until then, nothing is
            // computed.
            if (_mainCam == null)
            {
                _mainCam = Camera.main;
                if (_mainCam == null)
                {
                    return;
                }
                _shadowCam = GetComponent<Camera>();
                _shadowCamY = _shadowCam.transform.position.y;
            }

            var minx = float.MaxValue;
            var minz = float.MaxValue;
            var maxx = float.MinValue;
            var maxz = float.MinValue;
            foreach (var viewportPoint in ViewportPoints)
            {
                var ray = _mainCam.ViewportPointToRay(viewportPoint);
                float distance;
                // A corner ray that never meets the plane, such as one above the horizon, uses the
                // point 100 units along the ray instead.
                if (!CameraUtils.Plane.Raycast(ray, out distance))
                {
                    distance = 100;
                }
                var point = ray.GetPoint(distance);
                if (point.x < minx)
                {
                    minx = point.x;
                }
                if (point.z < minz)
                {
                    minz = point.z;
                }
                if (point.x > maxx)
                {
                    maxx = point.x;
                }
                if (point.z > maxz)
                {
                    maxz = point.z;
                }
            }

            var baseRect = NeighborsController.LastBaseRect;
            // A base rect whose z and w are both 0 or less counts as unset, so the box is then not
            // clamped. Its components are compared as (minX, minZ, maxX, maxZ).
            if (baseRect.z > 0 || baseRect.w > 0)
            {
                if (minx < baseRect.x)
                {
                    minx = baseRect.x;
                }
                if (minz < baseRect.y)
                {
                    minz = baseRect.y;
                }
                if (maxx > baseRect.z)
                {
                    maxx = baseRect.z;
                }
                if (maxz > baseRect.w)
                {
                    maxz = baseRect.w;
                }
            }

            var newProjectionBoundaries = new Vector4(minx, minz, maxx, maxz);
            if (_lastProjectionBoundaries != newProjectionBoundaries)
            {
                _lastProjectionBoundaries = newProjectionBoundaries;
                Shader.SetGlobalVector("_gShadowProjBoundaries", newProjectionBoundaries);

                // Example: a box with x from 10 to 30 and z from 0 to 10 gives centre (20, y, 5),
                // orthographicSize 5 (half the z extent) and aspect 2, so the view spans 20 units
                // in x.
                var w = maxx - minx;
                var h = maxz - minz;

                _shadowCam.transform.position = new Vector3(minx + w / 2, _shadowCamY, minz + h / 2);
                _shadowCam.orthographicSize = h / 2;
                _shadowCam.aspect = w / h;
            }
        }
    }
}
