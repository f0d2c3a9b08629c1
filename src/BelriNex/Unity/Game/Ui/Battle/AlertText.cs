/*
 * Shows an alert label for a given timeout, then fades its CanvasGroup alpha to zero over
 * HideDuration seconds and deactivates it. It uses unscaled time, so the timing ignores
 * Time.timeScale. Empty or null text hides the label at once.
 */
using TMPro;
using UnityEngine;
using BelriNex.Model.Battle;
using System;

namespace BelriNex.Unity.Game.Ui.Battle
{
    [RequireComponent(typeof(CanvasGroup))]
    public class AlertText : MonoBehaviour
    {
        private const float HideDuration = 0.3f;
        
        public TextMeshProUGUI Label;

        private float _normalAlpha;
        /// <summary>
        /// Unscaled time at which fading begins. 0 means no pending hide.
        /// </summary>
        private float _hideTime;
        private CanvasGroup _canvas;


        public void ShowText(String text, float timeout)
        {
            if(_canvas == null)
            {
                _canvas = GetComponent<CanvasGroup>();
            }

            if(string.IsNullOrEmpty(text))
            {
                Hide();
            }
            else
            {
                gameObject.SetActive(true);

                _hideTime = Time.unscaledTime + timeout;

                Label.text = text;

                // The first show records the alpha set on the canvas. Later shows restore it,
                // undoing any partial fade from the previous alert.
                if(_normalAlpha == 0)
                {
                    _normalAlpha = _canvas.alpha;
                }
                else
                {
                    _canvas.alpha = _normalAlpha;
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            _hideTime = 0;
        }

        public void Update()
        {
            if(_hideTime > 0 && _hideTime < Time.unscaledTime)
            {
                // Fraction of the fade done. For example, 0.15 s past the hide time gives 0.5, so
                // alpha is halfway to 0.
                var d = (Time.unscaledTime - _hideTime) / HideDuration;
                // A missing canvas hides the label at once instead of fading it.
                if(d >= 1 || _canvas == null)
                {
                    Hide();
                }
                else
                {
                    _canvas.alpha = Mathf.Lerp(_normalAlpha, 0, d);
                }
            }
        }
    }
}
