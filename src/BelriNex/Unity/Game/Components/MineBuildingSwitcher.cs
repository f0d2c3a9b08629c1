/*
 * Positions and scales this transform between the EmptyTransform pose and the pose it had on the
 * first SetFill, according to building fill. The first call snaps straight to the target pose.
 * Later changes of fill ease from the current pose over LerpDuration with a smoothstep curve,
 * driven by Update.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class MineBuildingSwitcher : MonoBehaviour, IBuildingChangeFill
    {
        public Transform EmptyTransform;
        public float LerpDuration = 1.0f;
        private Transform _transform;
        private BuildingFill _lastFill;
        private bool _inited;
        private float _startTime;
        private Vector3 _fullPos;
        private Vector3 _fullScale;
        private Vector3 _startPos;
        private Vector3 _startScale;
        private Vector3 _endPos;
        private Vector3 _endScale;

        public void SetFill(BuildingFill fill)
        {
            // The first call records the authored local pose as the full pose and always proceeds,
            // even for the same fill.
            if (_transform == null)
            {
                _transform = transform;
                _fullPos = _transform.localPosition;
                _fullScale = _transform.localScale;
            }
            else
            {
                if (_lastFill == fill)
                {
                    return;
                }
            }

            _lastFill = fill;
            // A fill index of 3 gives the full pose and 0 the empty pose; index 2 lands two thirds
            // of the way.
            var percent = fill.FillToIndex()/3f;

            _endPos = Vector3.Lerp(EmptyTransform.localPosition, _fullPos, percent);
            _endScale = Vector3.Lerp(EmptyTransform.localScale, _fullScale, percent);

            _startTime = Time.time;
            if (!_inited)
            {
                _inited = true;
                // Backdating by one duration makes the Update call below reach percent 1 and snap
                // instantly on the first fill.
                _startTime -= LerpDuration;
            }

            _startPos = _transform.localPosition;
            _startScale = _transform.localScale;

            Update();
        }

        public void Update()
        {
            // A zero start time marks the transition as finished.
            if (_startTime != 0)
            {
                var percent = (Time.time - _startTime)/LerpDuration;
                if (percent >= 1)
                {
                    _transform.localPosition = _endPos;
                    _transform.localScale = _endScale;
                    _startTime = 0;
                }
                else
                {
                    // Smoothstep 3p^2-2p^3: p=0.25 gives 0.15625 and p=0.5 gives 0.5, so motion
                    // starts and ends gently.
                    percent = percent*percent*(3f - 2f*percent);
                    _transform.localPosition = Vector3.Lerp(_startPos, _endPos, percent);
                    _transform.localScale = Vector3.Lerp(_startScale, _endScale, percent);
                }
            }
        }
    }
}
