// Stand-in for Unity's RectTransformUtility: conversions between screen points and RectTransform local points.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>Without a camera the screen point is a world point (overlay canvas).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>
        /// The point on the rect's plane under the screen point, in the rect's local space. False when
        /// the camera's ray misses that plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            else
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var plane = new Plane(rect.rotation * Vector3.back, rect.position);
                float enter;
                if (!plane.Raycast(ray, out enter))
                    return false;
                world = ray.GetPoint(enter);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
