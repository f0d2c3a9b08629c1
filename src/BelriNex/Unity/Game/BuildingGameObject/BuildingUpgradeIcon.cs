/*
 * Toggles a single bottom-left icon object; Awake hides it, so it stays hidden until Init(true) is
 * called.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingUpgradeIcon : MonoBehaviour
    {
        public GameObject IconLeftBottom;
        
        public void Init(bool enable)
        {
            IconLeftBottom.SetActive(enable);
        }

        public void Awake()
        {
            Init(false);
        }
    }
}
