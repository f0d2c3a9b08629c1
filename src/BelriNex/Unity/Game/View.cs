/*
 * Converts between model coordinates and Unity world positions at one-to-one scale: model X maps
 * to world X, model Y maps to world Z, and world height is always zero. To turn a screen point
 * into a model point, the main camera's ray is first hit on the ground plane, and then the height
 * is dropped.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    class View
    {
        public static Vector3 Model2View(float x, float y)
        {
            return new Vector3(x, 0, y);
        }

        public static Vector3 Model2View(FInt x, FInt y)
        {
            return Model2View(x.ToFloat(), y.ToFloat());
        }

        public static Vector3 Model2View(FVector v)
        {
            return Model2View(v.X.ToFloat(), v.Y.ToFloat());
        }

        public static Vector3 Model2View(Vector v)
        {
            return Model2View(v.X, v.Y);
        }

        public static Vector3 Model2View(FSize size)
        {
            return new Vector3(size.Width.ToFloat(), 0, size.Height.ToFloat());
        }

        public static FVector View2Model(Vector3 g)
        {
            // World y is dropped, so the world point (3, 7, 5) becomes the model point (3, 5).
            return new FVector((FInt)g.x, (FInt)g.z);
        }

        public static Vector3 Screen2View(Vector2 p)
        {
            Vector3 result;
            // On a miss the helper leaves result as the zero vector, so after logging the caller
            // still gets the world origin.
            if (!global::Unity.GameEngine.CameraUtils.ScreenToPlane(Camera.main, p, out result))
            {
                Debug.LogError(string.Format("Invalid point: {0}", p));
            }
            return result;
        }

        public static FVector Screen2Model(Vector2 p)
        {
            return View2Model(Screen2View(p));
        }

        static string RenderTimeImpl(long a, char suffixA, long b, char suffixB)
        {
            // Omits the second part when it is zero: (5, 'm', 0, 's') gives "5m", and (5, 'm', 30,
            // 's') gives "5m 30s".
            return b == 0 ? string.Format("{0}{1}", a, suffixA) : string.Format("{0}{1} {2}{3}", a, suffixA, b, suffixB);
        }
    }
}
