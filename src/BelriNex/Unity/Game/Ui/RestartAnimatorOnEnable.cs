/*
 * Fires the configured Animator trigger every time this object is enabled.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;

    [RequireComponent(typeof(Animator))]
    public class RestartAnimatorOnEnable : MonoBehaviour
    {
        public string AnimatorTrigger;

        public void OnEnable()
        {
            GetComponent<Animator>().SetTrigger(AnimatorTrigger);
        }
    }
}
