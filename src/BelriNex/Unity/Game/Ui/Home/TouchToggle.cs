using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A toggle that switches as soon as it is touched instead of on release.
    /// </summary>
    public class TouchToggle : Toggle, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
