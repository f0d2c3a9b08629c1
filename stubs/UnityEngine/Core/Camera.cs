// Stand-in for the Unity engine's Camera (projection and screen/world conversions with real maths; renders nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    public sealed class Camera : Behaviour
    {
        float m_Aspect = -1f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public Camera()
        {
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            orthographicSize = 5f;
            cullingMask = -1;
            clearFlags = CameraClearFlags.Skybox;
            backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
            useOcclusionCulling = true;
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var o in Engine.FindLiveObjects(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Always null here, since this stub never renders. In Unity it is the camera that is
        /// currently rendering, and it is set during rendering callbacks.
        /// </summary>
        public static Camera current { get { return null; } }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var o in Engine.FindLiveObjects(typeof(Camera)))
                    if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public int eventMask { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool useOcclusionCulling { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; }
        public float[] layerCullDistances { get; set; }
        public bool layerCullSpherical { get; set; }

        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect pr = pixelRect;
                return pr.height > 0f ? pr.width / pr.height : 1f;
            }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        /// <summary>
        /// Always zero in this stub. Unity reports the camera's world-space velocity from how it
        /// moved between frames.
        /// </summary>
        public Vector3 velocity { get { return Vector3.zero; } }

        /// <summary>
        /// Rebuilt from the transform on every read, with no setter. Unity's property can also be
        /// assigned a custom matrix, which is used until ResetWorldToCameraMatrix.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        /// <summary>
        /// Also read-only here. Unity lets a custom projection matrix be assigned in place of the
        /// one it computes.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
            float w = clip.w == 0f ? 1E-07f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -cam.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return ViewportToScreenPoint(v);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 cam;
            if (orthographic)
            {
                cam = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, -z);
            }
            else
            {
                float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                cam = new Vector3(nx * z * t * aspect, ny * z * t, -z);
            }
            return cameraToWorldMatrix.MultiplyPoint3x4(cam);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width == 0f ? 0f : (position.x - pr.x) / pr.width, pr.height == 0f ? 0f : (position.y - pr.y) / pr.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            return new Ray(near, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// These render and shader calls do nothing in this stub. Both RenderToCubemap overloads
        /// return true without drawing, whereas Unity renders and returns false when it cannot.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        public bool RenderToCubemap(Cubemap cubemap) { return true; }
        public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return true; }

        /// <summary>
        /// Copies only the settings listed below plus the transform, so values such as allowHDR,
        /// renderingPath, depthTextureMode and layerCullDistances stay unchanged here. Unity's
        /// CopyFrom copies all camera settings, including layer cull distances.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture;
            m_Rect = other.m_Rect;
            m_Aspect = other.m_Aspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }

    /// <summary>Stand-in for the Unity engine's Cubemap: a texture of six faces holding its size.</summary>
    public sealed class Cubemap : Texture
    {
        internal Cubemap() : this(64, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// mipChain is ignored and no face pixels are stored, so Apply does nothing. Unity's
        /// Cubemap keeps pixel data and uploads it on Apply.
        /// </summary>
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = width;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        public void Apply() { }
    }
}
