/*
 * Generic internal loader of Unity objects: Load takes a path and a list of callbacks, and Unload
 * returns a bool and takes a force flag.
 */
using Object = UnityEngine.Object;

namespace Unity.ImageLoader
{
    using System.Collections.Generic;
    using System;

    internal interface IAssetLoader<TObj>
        where TObj : UnityEngine.Object
    {
        void Load(string path, List<Action<TObj>> callback);
        bool Unload(TObj obj, bool force);
    }
}
