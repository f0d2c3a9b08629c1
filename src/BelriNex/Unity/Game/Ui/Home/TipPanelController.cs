using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A tip bubble: shows the text it is given and hides its Panel while the text is empty.
    /// </summary>
    public class TipPanelController : MonoBehaviour
    {
        public GameObject Panel;
        public TextMeshProUGUI Text;

        public void UpdateText(string text)
        {
            if (Text != null)
            {
                Text.text = text;
            }
            if (Panel != null)
            {
                Panel.SetActive(!string.IsNullOrEmpty(text));
            }
        }
    }
}
