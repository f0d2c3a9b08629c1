/*
 * Internal contract that gets and sets an image and its colour on a component; TContainer is
 * contravariant, while TImage stays invariant because it is also returned.
 */
using UnityEngine;

namespace Unity.ImageLoader
{
    internal interface IImagePlacer<in TContainer, TImage>
        where TContainer : Component
        where TImage : Object
    {
        void SetImage(TContainer container, TImage image);
        TImage GetImage(TContainer container);

        void SetColor(TContainer container, Color color);
        Color GetColor(TContainer container);
    }
}
