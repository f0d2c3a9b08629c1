/*
 * Shows a floating text, tied to a world position, that rises and fades and then returns itself to
 * its pool. StartAnimation sets the text, color and start time. Update moves and fades the text
 * each frame while the start time is nonzero, and Done ends the run and releases the pooled
 * object.
 */
using TMPro;
using UnityEngine;
using BelriNex.Model.Types;
using static Unity.Utils.PoolManager;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class AddResources : IconJointWorldPosition
    {
        public float MoveUpDelta = 100f;
        public float MoveUpDuration = 1.5f;
        public TextMeshProUGUI TextObject;
        private float _startTime;
        private RectTransform _transformRect;
        private Vector2 _beginPos;
        private Vector2 _endPos;
        private PooledObject _returnPool;

        public string Text { get { return TextObject.text; } set { TextObject.text = value; } }

        public void StartAnimation(ResourceId resourceId, string text, Vector3 worldPos, PooledObject returnPool)
        {
            Text = text;
            var textMesh = TextObject.GetComponent<TextMeshProUGUI>();
            // Gems, gold and steam each get their own text color; other resources log a warning
            // and use white.
            switch (resourceId)
            {
                case ResourceId.Gems:
                    textMesh.color = new Color(253f/255f, 67f/255f, 1f);
                    break;
                case ResourceId.Gold:
                    textMesh.color = new Color(1, 234f/255f,0);
                    break;
                case ResourceId.Steam:
                    textMesh.color = new Color(236f / 255f, 247f / 255f, 1f);
                    break;
                default:
                    Debug.LogWarning("Unknown resource type: " + resourceId);
                    textMesh.color = Color.white;
                    break;
            }
            _returnPool = returnPool;
            // The start position is captured on first use only, so a pooled instance starts from
            // its prefab position rather than from where its last rise ended.
            if (_transformRect == null)
            {
                _transformRect = (RectTransform)TextObject.transform;
                _beginPos = _transformRect.anchoredPosition;
                ScaleIconByDistance = global::Unity.Utils.UiJointTransformComponent.DefaultScaleIconByDistance;
            }
            _endPos = _beginPos;
            _endPos.y += MoveUpDelta;
            _startTime = Time.time;
            WorldPosition = worldPos;
            Enabled = true;
            Visible = false;
        }

        public override void Update()
        {
            base.Update();
            if (_startTime > 0)
            {
                // t runs from 0 to 1 over MoveUpDuration seconds, and Lerp clamps it, so any
                // overshoot holds the end position.
                var t = (Time.time - _startTime)/MoveUpDuration;
                _transformRect.anchoredPosition = Vector2.Lerp(_beginPos, _endPos, t);
                var color = TextObject.color;
                // Alpha is 1 minus t cubed, so at t = 0.5 it is still 0.875 and most of the fade
                // happens near the end.
                color.a = Mathf.Lerp(1, 0, t*t*t);
                TextObject.color = color;
                if (t >= 1)
                {
                    Done();
                }
            }
        }

        void Done()
        {
            // A zero start time stops Update from animating until the next StartAnimation.
            _startTime = 0;
            Enabled = false;
            _returnPool.Destroy();
        }
    }
}
