// Stand-in for the Unity engine's rendering settings and helpers (QualitySettings, RenderSettings, DynamicGI, StaticBatchingUtility, GeometryUtility, SpriteRenderer, TextMesh, Light): values are kept, nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static int vSyncCount { get; set; }
        public static float shadowDistance { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int pixelLightCount { get; set; }
        public static float lodBias { get; set; }

        /// <summary>
        /// This always returns 0, and the setters below do nothing. Unity reports and changes the
        /// active quality level.
        /// </summary>
        public static int GetQualityLevel() { return 0; }
        public static void SetQualityLevel(int index) { }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Cubemap customReflection { get; set; }
        public static float reflectionIntensity { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Empty here. Unity rebuilds the ambient and reflection environment lighting.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Both overloads do nothing here. Unity merges the meshes into static batches.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public static class GeometryUtility
    {
        /// <summary>The six planes of the camera's view volume (left, right, bottom, top, near, far), normals pointing inside.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            var planes = new Plane[6];
            planes[0] = FromRow(r3 + r0);
            planes[1] = FromRow(r3 - r0);
            planes[2] = FromRow(r3 + r1);
            planes[3] = FromRow(r3 - r1);
            planes[4] = FromRow(r3 + r2);
            planes[5] = FromRow(r3 - r2);
            return planes;
        }

        static Plane FromRow(Vector4 v)
        {
            var n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            if (len <= 0f) return new Plane(Vector3.up, 0f);
            return new Plane(n / len, v.w / len);
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                Vector3 n = p.normal, c = bounds.center, e = bounds.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public SpriteRenderer() { color = Color.white; }
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public sealed class TextMesh : Component
    {
        public TextMesh() { color = Color.white; characterSize = 1f; fontSize = 0; text = string.Empty; }
        public string text { get; set; }
        public Color color { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public Light() { color = Color.white; intensity = 1f; range = 10f; spotAngle = 30f; type = LightType.Point; }
        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
        public float spotAngle { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; }
        public int cullingMask { get; set; }
    }

    public sealed class Skybox : Behaviour
    {
        public Material material { get; set; }
    }
}
