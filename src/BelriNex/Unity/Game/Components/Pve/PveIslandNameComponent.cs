/*
 * Shows an island's name on a pooled icon placed over a model; the constructor finds the text
 * label once, and Init then fills it in.
 */
using TMPro;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveIslandNameComponent : PveIconOverModel
    {
        private readonly TextMeshProUGUI _text;

        public PveIslandNameComponent(GameObject model, Vector3 worldPosition, PooledObject icon)
            : base(model, worldPosition, icon)
        {
            _text = icon.Model.GetComponentInChildren<TextMeshProUGUI>();
            // Moving the icon first among its siblings makes Unity UI draw it beneath icons placed
            // after it.
            icon.Model.transform.SetAsFirstSibling();
        }

        public void Init(string islandName)
        {
            _text.text = islandName;
        }
    }
}
