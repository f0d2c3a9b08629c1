/*
 * Shows a blocking overlay while any reason holds it. Freeze adds a reason and activates the layer
 * with the opaque or transparent cover, Unfreeze removes one and hides the layer once none remain,
 * and Reset drops them all.
 */
namespace Unity.GameEngine
{
    using System.Collections.Generic;
    
    using UnityEngine;

    public class FreezeLayer : UiLayerBase
    {
        protected override bool HaveCloseAnimation => false;
        public GameObject Opaque;
        public GameObject Transparent;

        private bool _opaque;
        private readonly List<int> _reasons = new List<int>();
        
        public void Freeze(int reason, bool opaque = true)
        {
            // A reason already held is ignored, so one Unfreeze releases it however often it was
            // frozen.
            if (_reasons.Contains(reason))
            {
                return;
            }
            _reasons.Add(reason);
            // Once any reason asks for opaque, the cover stays opaque until every reason is
            // cleared.
            _opaque |= opaque;
            Opaque.SetActive(_opaque);
            Transparent.SetActive(!_opaque);
            Active = true;
        }

        public void Unfreeze(int reason)
        {
            if (!_reasons.Contains(reason))
            {
                return;
            }
            
            _reasons.Remove(reason);
            if (_reasons.Count == 0)
            {
                _opaque = false;
                Active = false;
            }
        }

        public void Reset()
        {
            _reasons.Clear();
            _opaque = false;
            Active = false;
        }

        public bool Freezed() => Active;

        public bool Freezed(int reason) => Active && _reasons.Contains(reason);

        protected override void BackButtonPressed()
        {
        }
    }
}
