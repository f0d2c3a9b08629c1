/*
 * Switches a lab timer between an idle marker and a progress display with a bar and an icon. Any
 * reference may be null and is then skipped, and SetActive runs only when the state actually
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class LaboratoryTimer : MonoBehaviour
    {
        public GameObject Idle;
        public GameObject NormalContainer;
        public Image TimerIcon;
        public BuildingProgressBar ProgressBar;
        
        /// <summary>
        /// Both parts start hidden until the first UpdateInfo call.
        /// </summary>
        public void Start()
        {
            if (Idle != null)
                Idle.SetActive(false);
            if (NormalContainer != null)
                NormalContainer.SetActive(false);
        }

        public void UpdateInfo(bool idle, float percent, string text, Sprite iconSprite=null)
        {
            if (Idle != null && Idle.activeSelf != idle)
                Idle.SetActive(idle);
            var show = !idle;
            if (NormalContainer != null && NormalContainer.activeSelf != show)
                NormalContainer.SetActive(show);
            if (show)
            {
                if (ProgressBar != null)
                    ProgressBar.UpdateInfo(percent, text);
                // The current icon is kept when no sprite is given.
                if (iconSprite != null && TimerIcon != null && TimerIcon.sprite != iconSprite)
                    TimerIcon.sprite = iconSprite;
            }
        }
    }
}
