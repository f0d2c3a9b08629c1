/*
 * Sets up a building icon's "new" marker and count text and returns itself so calls can be
 * chained.
 */
using BelriNex.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class BuildingIconScript : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI Count;
        public TextMeshProUGUI New;

        public BuildingIconScript Set(BuildingDescription bld, int count, bool isNew)
        {
            New.enabled = isNew;
            // A count of 1 or less hides the text. A count of 3 shows "x3".
            if (count > 1)
            {
                Count.enabled = true;
                Count.text = "x" + count;
            }
            else
            {
                Count.enabled = false;
            }
            return this;
        }
    }
}
