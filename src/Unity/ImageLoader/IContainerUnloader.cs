/*
 * Unloads a container's image after a float delay, with every option required and none defaulted.
 */
namespace Unity.ImageLoader
{
    using System;
    using UnityEngine;

    public interface IContainerUnloader<in TContainer>
        where TContainer : Component
    {
        void UnloadImageFromContainer(TContainer container, float delay, bool forceUnload, bool silent, Action callback);
    }
}
