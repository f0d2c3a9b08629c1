/*
 * Shows one inventory entry: the count as "x" plus the number, so 5 gives "x5", and a localized
 * level label followed by the level.
 */
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class InventoryItemPanel : MonoBehaviour
    {
        public TextMeshProUGUI Count;
        public TextMeshProUGUI Level;
        public RawImage Image;
        
        public void Set(int descId, int level, int count)
        {
            Count.text = "x" + count;
            Level.text = LangUtils.Lang("Level") + " " + level;
        }
    }
}
