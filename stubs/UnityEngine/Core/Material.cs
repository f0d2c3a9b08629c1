// Stand-in for the Unity engine's Material and Shader (named properties and keywords kept in dictionaries; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        internal Material() { shader = new Shader(); }

        public Material(Shader shader)
        {
            this.shader = shader;
            if (shader != null) name = shader.name;
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); }
        }

        T Get<T>(int id, T fallback)
        {
            object v;
            return m_Props.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        /// <summary>
        /// HasProperty is true here only for names that were set on this material or copied into
        /// it. Unity instead reports whether the material's shader declares the property, so a
        /// shader property that was never set gives false in this stub but true in Unity.
        /// </summary>
        public bool HasProperty(string name) { return m_Props.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Props.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Props[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public Matrix4x4 GetMatrix(int nameID) { return Get(nameID, Matrix4x4.identity); }

        public void SetTextureOffset(string name, Vector2 value) { m_Props[Shader.PropertyToID(name + "_ST.offset")] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_Props[Shader.PropertyToID(name + "_ST.scale")] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            m_Keywords.Clear();
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
        }

        internal override Object CloneAsset()
        {
            var m = new Material(this);
            m.name = name + " (Instance)";
            return m;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        internal Shader() { }

        /// <summary>
        /// Always true in this stub. Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; }
        public static int globalMaximumLOD { get; set; }

        /// <summary>
        /// Any name gives a new Shader with that name, so this stub never returns null. Unity
        /// returns null when no shader of that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        static void SetGlobal(int id, object value) { lock (s_Globals) s_Globals[id] = value; }

        static T GetGlobal<T>(int id, T fallback)
        {
            lock (s_Globals)
            {
                object v;
                return s_Globals.TryGetValue(id, out v) && v is T ? (T)v : fallback;
            }
        }

        public static void SetGlobalFloat(string name, float value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { SetGlobal(nameID, value); }
        public static float GetGlobalFloat(string name) { return GetGlobal(PropertyToID(name), 0f); }
        public static float GetGlobalFloat(int nameID) { return GetGlobal(nameID, 0f); }
        public static void SetGlobalInt(string name, int value) { SetGlobal(PropertyToID(name), (float)value); }
        public static void SetGlobalInt(int nameID, int value) { SetGlobal(nameID, (float)value); }
        public static int GetGlobalInt(string name) { return (int)GetGlobal(PropertyToID(name), 0f); }
        public static int GetGlobalInt(int nameID) { return (int)GetGlobal(nameID, 0f); }
        public static void SetGlobalColor(string name, Color value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { SetGlobal(nameID, value); }
        public static Color GetGlobalColor(string name) { return GetGlobal(PropertyToID(name), Color.clear); }
        public static Color GetGlobalColor(int nameID) { return GetGlobal(nameID, Color.clear); }
        public static void SetGlobalVector(string name, Vector4 value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobal(nameID, value); }
        public static Vector4 GetGlobalVector(string name) { return GetGlobal(PropertyToID(name), Vector4.zero); }
        public static Vector4 GetGlobalVector(int nameID) { return GetGlobal(nameID, Vector4.zero); }
        public static void SetGlobalTexture(string name, Texture value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { SetGlobal(nameID, value); }
        public static Texture GetGlobalTexture(string name) { return GetGlobal<Texture>(PropertyToID(name), null); }
        public static Texture GetGlobalTexture(int nameID) { return GetGlobal<Texture>(nameID, null); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { SetGlobal(nameID, value); }
        public static Matrix4x4 GetGlobalMatrix(string name) { return GetGlobal(PropertyToID(name), Matrix4x4.identity); }
        public static Matrix4x4 GetGlobalMatrix(int nameID) { return GetGlobal(nameID, Matrix4x4.identity); }
        public static void SetGlobalBuffer(string name, ComputeBuffer value) { SetGlobal(PropertyToID(name), value); }
        public static void SetGlobalBuffer(int nameID, ComputeBuffer value) { SetGlobal(nameID, value); }

        public static void EnableKeyword(string keyword) { lock (s_Keywords) s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_Keywords) s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_Keywords) return s_Keywords.Contains(keyword); }

        /// <summary>
        /// Empty in this stub. Unity fully loads all shaders here.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    /// <summary>Stand-in for the Unity engine's ComputeBuffer: a plain array of the given count and stride.</summary>
    public sealed class ComputeBuffer : IDisposable
    {
        Array m_Data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; private set; }
        public int stride { get; private set; }

        public void SetData(Array data) { m_Data = (Array)data.Clone(); }

        public void GetData(Array data)
        {
            if (m_Data != null) Array.Copy(m_Data, data, Math.Min(m_Data.Length, data.Length));
        }

        public bool IsValid() { return count > 0; }
        public void Release() { count = 0; m_Data = null; }
        public void Dispose() { Release(); }
    }
}
