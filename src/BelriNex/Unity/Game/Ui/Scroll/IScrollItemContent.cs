/*
 * Exposes the content size as a read-only Unity Vector2.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public interface IScrollItemContent
    {
        Vector2 Size { get; }
    }
}
