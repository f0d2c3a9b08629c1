/*
 * The lowercase enabled property matches Unity's Behaviour.enabled, so a MonoBehaviour satisfies
 * it directly.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public interface IPveClickBehaviour
    {
        void Run(Collider targetCollider = null);

        bool enabled { get; set; }
    }
}
