/*
 * Loads an image from a resources path into a component; TContainer is contravariant, so a loader
 * for Component also serves any subtype.
 */
namespace Unity.ImageLoader
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public interface IContainerLoader<in TContainer>
        where TContainer : Component
    {
        void LoadImageForContainer(string resourcesPath, TContainer container, Action callback = null, bool restoreColor = true, bool useFirstCallback = true, bool silent = false);
    }
}
