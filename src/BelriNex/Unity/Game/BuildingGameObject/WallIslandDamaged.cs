/*
 * Swaps a wall renderer to a damaged material once: setting Damaged to true starts a coroutine
 * that waits 0.3 seconds and then assigns the material.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class WallIslandDamaged : MonoBehaviour
    {
        private const float PauseBeforeSetDamaged = 0.3f;

        public MeshRenderer ApplyTo;
        public Material DamagedMaterial;

        private bool _damaged;

        public bool Damaged
        {
            set
            {
                // Only the first change from false to true starts the coroutine, and setting it to
                // false afterwards never clears the flag or restores the material.
                if (value && !_damaged)
                {
                    _damaged = true;
                    StartCoroutine(SetDamaged());
                }
            }

            get
            {
                return _damaged;
            }
        }

        private System.Collections.IEnumerator SetDamaged()
        {
            yield return new WaitForSeconds(PauseBeforeSetDamaged);
            ApplyTo.sharedMaterial = DamagedMaterial;
        }
    }
}
