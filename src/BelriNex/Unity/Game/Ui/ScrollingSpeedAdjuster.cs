/*
 * On Awake, sets the scroll sensitivity of a ScrollRect on the same object to 20; without one,
 * nothing happens.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;

    using UnityEngine.UI;

    public class ScrollingSpeedAdjuster : MonoBehaviour
    {
        void Awake()
        {
            var scrollRect = GetComponent<ScrollRect>();

            if (scrollRect != null)
            {
                scrollRect.scrollSensitivity = 20;
            }
        }
    }
}
