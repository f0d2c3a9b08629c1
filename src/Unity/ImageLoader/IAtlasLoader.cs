/*
 * Extends the container loader with atlas loading, taking a map from each container to a string,
 * one optional callback, restoreColor on and silent off by default.
 */
namespace Unity.ImageLoader
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public interface IAtlasLoader<TContainer> : IContainerLoader<TContainer>
        where TContainer : Component
    {
        void LoadSpritesFromAtlas(AtlasStorageParameters atlasParams, Dictionary<TContainer, string> containers, Action callback = null, bool restoreColor = true,
            bool silent = false);
    }
}
