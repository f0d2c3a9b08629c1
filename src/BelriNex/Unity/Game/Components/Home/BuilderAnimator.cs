/*
 * Forwards an integer state to an Animator parameter and skips repeats. Before Start it only
 * records the value, which Start then applies, and OnEnable reapplies the last state after
 * reactivation. State 0 counts as nothing to reapply, so neither path pushes it.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    public class BuilderAnimator : MonoBehaviour
    {
        public Animator MyAnimator;
        public string AnimatorFieldName = "State";

        private bool _inited;
        private int _lastType;

        public void ChangeState(int type)
        {
            if (_lastType == type)
            {
                return;
            }
            _lastType = type;
            if (_inited)
            {
                MyAnimator.SetInteger(AnimatorFieldName, type);
            }
        }

        public void Start()
        {
            _inited = true;
            if (MyAnimator == null)
            {
                MyAnimator = GetComponent<Animator>();
            }

            if (_lastType != 0)
            {
                MyAnimator.SetInteger(AnimatorFieldName, _lastType);
            }
        }

        public void OnEnable()
        {
            if (_inited)
            {
                if (_lastType != 0)
                {
                    int type = _lastType;
                    // _lastType is cleared first so that ChangeState's duplicate check does not
                    // swallow the reapplied value.
                    _lastType = 0;
                    ChangeState(type);
                }
            }
        }
    }
}
