/*
 * Loads an image from a resources path into a container under a texture name, with callback,
 * useFirstCallback and silent given defaults.
 */
namespace Unity.ImageLoader
{
    using UnityEngine;
    using System;

    public interface IMaterialLoader<in TContainer>
        where TContainer : Component
    {
        void LoadImageForMaterial(string resourcesPath, TContainer container, string textureName, Action callback = null, bool useFirstCallback = true, bool silent = false);
    }
}
