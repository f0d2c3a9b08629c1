/*
 * Sets a progress bar's slider value and its label, skipping the text assignment when the string
 * is unchanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BuildingProgressBar : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Slider ProgresSlider;

        public void UpdateInfo(float percent, string text)
        {
            if (Text.text != text)
            {
                Text.text = text;
            }

            ProgresSlider.value = percent;
        }
    }
}
