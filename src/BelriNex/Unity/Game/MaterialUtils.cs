/*
 * Restyles mesh renderers: one helper pushes a lightmap texture through a property block, and the
 * other swaps materials by name prefix using ReplaceMaterial pairs, in either direction.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    [Serializable]
    public class ReplaceMaterial
    {
        public Material FromMaterial;
        public Material ToMaterial;
    }

    public static class MaterialUtils
    {
        /// <summary>
        /// Builds one block holding only "_LightMapTex" and applies it to each renderer, replacing
        /// any property block the renderer already had, without changing its materials.
        /// </summary>
        public static void ChangeLightmap(MeshRenderer[] applyTo, Texture lightmap)
        {
            var block = new MaterialPropertyBlock();
            block.SetTexture("_LightMapTex", lightmap);
            foreach (var renderer in applyTo)
            {
                renderer.SetPropertyBlock(block);
            }
        }

        /// <summary>
        /// Matches names by prefix against sharedMaterials, so names carrying Unity's " (Instance)"
        /// suffix still match. With returnOriginal set, ToMaterial names are matched and
        /// FromMaterial is put back. The renderer is reassigned only when at least one slot of the
        /// current pair matched.
        /// </summary>
        public static void ChangeMaterial(Transform t, ReplaceMaterial[] newMaterials, bool returnOriginal = false)
        {
            var meshRenderer = t.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                return;

            foreach (var newMaterial in newMaterials)
            {
                var args = meshRenderer.materials;
                bool hasReplace = false;
                for (var i = 0; i < meshRenderer.sharedMaterials.Length; i++)
                {
                    var currentMaterial = meshRenderer.sharedMaterials[i];
                    if (currentMaterial.name.StartsWith(returnOriginal ? newMaterial.ToMaterial.name : newMaterial.FromMaterial.name))
                    {
                        args[i] = returnOriginal ? newMaterial.FromMaterial : newMaterial.ToMaterial;
                        hasReplace = true;
                    }
                }
                if (hasReplace)
                    meshRenderer.materials = args;
            }
        }
    }
}
