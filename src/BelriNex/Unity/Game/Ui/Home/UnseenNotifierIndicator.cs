using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A badge with the number of things not yet seen. The Badge hides at zero; this object stays
    /// active so it can still be found.
    /// </summary>
    public class UnseenNotifierIndicator : MonoBehaviour
    {
        public GameObject Badge;
        public TextMeshProUGUI Count;

        public void SetCount(int count)
        {
            if (Badge != null)
            {
                Badge.SetActive(count > 0);
            }
            if (Count != null)
            {
                Count.text = count.ToString();
            }
        }
    }
}
