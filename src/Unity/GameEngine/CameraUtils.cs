/*
 * Camera helpers that cast rays from screen or viewport points onto a horizontal ground plane at
 * height 0 and report where they hit. Also detects screen edges and compares rotations. Hits rely
 * on Unity's Plane.Raycast, which fails for rays parallel to the plane or pointing away from it.
 * Each helper handles a miss in its own way.
 */
using System;
using UnityEngine;

namespace Unity.GameEngine
{
    public static class CameraUtils
    {
        /// <summary>
        /// Public and writable, so the plane used by the overloads without a plane argument can be
        /// replaced at run time.
        /// </summary>
        public static Plane Plane = new Plane(Vector3.up, Vector3.zero);

        public static bool ScreenToPlane(this Camera camera, Vector3 screenPoint, Plane plane, out Vector3 pos)
        {
            var ray = camera.ScreenPointToRay(screenPoint);
            float dist;
            // On a miss, pos is the zero vector and false is returned, so callers can tell a miss
            // from a hit at the origin.
            if (!plane.Raycast(ray, out dist))
            {
                pos = new Vector3();
                return false;
            }
            pos = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenToPlane(this Camera camera, Vector3 screenPoint, out Vector3 pos)
        {
            return ScreenToPlane(camera, screenPoint, Plane, out pos);
        }

        /// <summary>
        /// Fills res[0] to res[3] with the ground points under the bottom-left, bottom-right,
        /// top-left and top-right viewport corners. res needs at least four entries, and a corner
        /// whose ray misses keeps its old value.
        /// </summary>
        public static void ProjectViewportToPlane(this Camera camera, ref Vector3[] res)
        {
            float dist;
            Ray ray;

            ray = camera.ViewportPointToRay(Vector3.zero);
            if (Plane.Raycast(ray, out dist))
            {
                res[0] = ray.GetPoint(dist);
            }

            ray = camera.ViewportPointToRay(new Vector3(1f, 0f));
            if (Plane.Raycast(ray, out dist))
            {
                res[1] = ray.GetPoint(dist);
            }

            ray = camera.ViewportPointToRay(new Vector3(0f, 1f));
            if (Plane.Raycast(ray, out dist))
            {
                res[2] = ray.GetPoint(dist);
            }

            ray = camera.ViewportPointToRay(new Vector3(1f, 1f));
            if (Plane.Raycast(ray, out dist))
            {
                res[3] = ray.GetPoint(dist);
            }
        }

        public static Vector3 ProjectViewportToPlane(this Camera camera, Vector2 point)
        {
            float dist;
            var ray = camera.ViewportPointToRay(point);
            // A miss returns Vector3.zero, the same value as a hit at the origin.
            return Plane.Raycast(ray, out dist) ? ray.GetPoint(dist) : Vector3.zero;
        }

        public static Vector3 ProjectViewportToPlane(this Camera camera, float x, float y)
        {
            return ProjectViewportToPlane(camera, new Vector2(x, y));
        }

        public static Vector3 ProjectScreenToPlane(this Camera camera, Vector2 point)
        {
            float dist;
            var ray = camera.ScreenPointToRay(point);
            return Plane.Raycast(ray, out dist) ? ray.GetPoint(dist) : Vector3.zero;
        }

        public static Vector3 ProjectCenterToPlane(this Camera camera)
        {
            float dist;
            var ray = camera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
            return Plane.Raycast(ray, out dist) ? ray.GetPoint(dist) : Vector3.zero;
        }

        public static float DistanceToPlane(this Camera camera)
        {
            var ray = new Ray(camera.transform.position, camera.transform.forward);
            float dist;
            if (Plane.Raycast(ray, out dist))
            {
                return dist;
            }
            // 0 when the camera's forward ray misses the plane.
            return 0;
        }

        [Flags]
        public enum ScreenEdge
        {
            None = 0,
            Left = 1 << 0,
            Right = 1 << 1,
            Top = 1 << 2,
            Bottom = 1 << 3,
        }

        public static ScreenEdge ItsScreenEdge(Vector2 screenPosition, float borderWidthInch)
        {
            var result = ScreenEdge.None;
            // Screen.dpi is 0 when unknown, in which case 96 is used.
            var dpi = Screen.dpi <= 0 ? 96f : Screen.dpi;

            // Only the nearer horizontal edge is tested, then the nearer vertical one, so at most
            // one of Left/Right and one of Top/Bottom is set. On a 1920-pixel-wide screen at 96
            // dpi, x = 48 is 0.5 inch from the left, so a 0.6-inch border flags Left.
            var horizontalLeft = screenPosition.x < Screen.width / 2f;
            var dist = (horizontalLeft ? screenPosition.x : Screen.width - screenPosition.x) / dpi;
            if (dist <= borderWidthInch)
            {
                result |= horizontalLeft ? ScreenEdge.Left : ScreenEdge.Right;
            }

            // Screen y grows upward, so the lower half maps to Bottom.
            var verticalBottom = screenPosition.y < Screen.height / 2f;
            dist = (verticalBottom ? screenPosition.y : Screen.height - screenPosition.y) / dpi;
            if (dist <= borderWidthInch)
            {
                result |= verticalBottom ? ScreenEdge.Bottom : ScreenEdge.Top;
            }

            return result;
        }

        public static bool IsRotated(Quaternion def, Quaternion current)
        {
            // Component-wise comparison with a 0.00001 tolerance.
            return Math.Abs(def.x - current.x) > 0.00001f
                || Math.Abs(def.y - current.y) > 0.00001f
                || Math.Abs(def.z - current.z) > 0.00001f
                || Math.Abs(def.w - current.w) > 0.00001f;
        }

    }
}
