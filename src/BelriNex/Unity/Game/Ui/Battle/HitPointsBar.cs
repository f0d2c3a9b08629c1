/*
 * Drives a Slider-based hit-point bar. Hp reads and writes the slider value and swaps the fill
 * sprite to RedSprite when the value is low, and Init stretches the bar's height. Components are
 * looked up lazily, so Init and Hp can be called in either order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
    [RequireComponent(typeof(Slider))]
    public class HitPointsBar : MonoBehaviour
    {
        public float BiggerHeight = 20;
        public int RedPercent = 20;
        public Sprite RedSprite;

        private Slider _hitPointsBar;
        private Image _baseImage;
        private Sprite _greenSprite;
        private RectTransform _rect;
        private bool _redSprite;
        private float _normalHeight;

        public void Init(float scaleHeight)
        {
            if (_hitPointsBar == null)
            {
                InitComponent();
            }
            var delta = _rect.sizeDelta;
            // The original height is captured only once, so repeated Init calls interpolate from
            // it rather than from an already stretched size.
            if (_normalHeight <= 0)
            {
                _normalHeight = delta.y;
            }
            // A scaleHeight of 0 keeps the original height and 1 gives BiggerHeight. For example,
            // height 10, BiggerHeight 20 and scale 0.5 give 15.
            _rect.sizeDelta = new Vector2(delta.x, Mathf.Lerp(_normalHeight, BiggerHeight, scaleHeight));
        }

        public float Hp
        {
            get
            {
                if (_hitPointsBar == null)
                {
                    InitComponent();
                }
                return _hitPointsBar.value;
            }
            set
            {
                if (_hitPointsBar == null)
                {
                    InitComponent();
                }
                // The percent is turned into a fraction, so with RedPercent 20 a value of 0.2 or
                // less counts as red.
                var red = value <= RedPercent / 100f;
                // The sprite is changed only when the red state flips.
                if (red != _redSprite)
                {
                    _redSprite = red;
                    _baseImage.sprite = red ? RedSprite : _greenSprite;
                }
                _hitPointsBar.value = value;
            }
        }

        private void InitComponent()
        {
            _rect = (RectTransform) transform;
            _hitPointsBar = GetComponent<Slider>();
            _baseImage = _hitPointsBar.fillRect.GetComponent<Image>();
            // The fill's starting sprite is kept as the one to restore when the value rises above
            // the red threshold.
            _greenSprite = _baseImage.sprite;
        }
    }
}
