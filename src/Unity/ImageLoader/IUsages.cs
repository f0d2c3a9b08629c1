/*
 * Records a usage of an image by a container, where both type parameters must be Unity objects.
 */
using Object = UnityEngine.Object;

namespace Unity.ImageLoader
{
    using UnityEngine;

    internal interface IUsages<in T>
        where T : Object
    {
        void AddUsage<TContainer>(T image, TContainer container)
            where TContainer : Component;
    }
}
