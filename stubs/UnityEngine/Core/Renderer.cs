// Stand-in for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, ...): hold materials and flags, draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// In this stub, true means only that the renderer is enabled and its object is active in
        /// the hierarchy. Unity reports true only when some camera actually renders the object.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public bool receiveShadows { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; }
        public int lightmapIndex { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }

        /// <summary>
        /// The eight corners of the MeshFilter mesh bounds are moved to world space and enclosed.
        /// With no MeshFilter or mesh, the result is a zero-size box at the transform position.
        /// Skinned and sprite renderers inherit this too, whereas Unity takes their bounds from
        /// their own mesh or sprite.
        /// </summary>
        public virtual Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = f.sharedMesh.bounds;
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return b;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        /// <summary>The engine gives each renderer its own material copies on first access.</summary>
        public Material material
        {
            get { Instance(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
            var copy = new Material[m_Materials.Length];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = m_Materials[i] == null ? null : (Material)m_Materials[i].CloneAsset();
            m_Materials = copy;
        }

        MaterialPropertyBlock m_Block;

        /// <summary>
        /// This stub keeps the block object itself, so later edits to it show up here at once.
        /// Unity copies the values when this is called.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) return;
            dest.Clear();
            if (m_Block != null) dest.CopyFrom(m_Block);
        }

        public bool HasPropertyBlock() { return m_Block != null; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }

        public void BakeMesh(Mesh mesh)
        {
            // Vertices and triangles are copied from sharedMesh unchanged, so bones and blend
            // shapes are ignored and no other vertex data is carried over. Unity bakes the current
            // skinned pose.
            if (mesh == null || sharedMesh == null) return;
            mesh.Clear();
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
            mesh.RecalculateBounds();
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public bool isEmpty { get { return m_Values.Count == 0; } }

        public void Clear() { m_Values.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }

        T Get<T>(int id, T fallback)
        {
            object v;
            return m_Values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public void SetFloat(string name, float value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetColor(string name, Color value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public Color GetColor(int nameID) { return Get(nameID, Color.clear); }
        public void SetVector(string name, Vector4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Values[nameID] = value; }
    }
}
