/*
 * Unloads the named texture from a container after a delay, with all options required and none
 * defaulted.
 */
namespace Unity.ImageLoader
{
    using System;
    using UnityEngine;

    public interface IMaterialUnloader<in TContainer>
        where TContainer : Component
    {
        void UnloadImageFromMaterial( TContainer container, string textureName, float delay, bool forceUnload, bool silent, Action callback );
    }
}
