/*
 * Pulses a highlight Image by driving its alpha and uniform x/y scale from two curves. It also
 * bobs an optional exclamation up and down. All of these are sampled from global game time every
 * frame.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
  [RequireComponent(typeof (Image))]
  public class PveIconHighlightAnimator : MonoBehaviour
  {
    private const float AnimationTime = 1.8f;
    private const float ExclamationAnimationTime = 0.9f;

    public AnimationCurve ScaleCurve;
    public AnimationCurve AlphaCurve;
    public RectTransform Exclamation;
    public AnimationCurve ExclamationCurve;

    private Image _image;
    private Color _color = Color.white;
    private Vector3 _scale = Vector3.one;

    public void Start()
    {
      if (_image == null)
        _image = GetComponent<Image>();
    }

    public void Update()
    {
      // The curve input is Time.time measured in cycles, so at 3.6 s it is 2.0. Looping therefore
      // depends on the curve's own wrap mode, and all instances stay in step because they share
      // one clock.
      _color.a = AlphaCurve.Evaluate(Time.time / AnimationTime);
      _image.color = _color;

      float s = ScaleCurve.Evaluate(Time.time / AnimationTime);
      _scale.x = _scale.y = s;
      gameObject.RectTransform().localScale = _scale;

      if (Exclamation != null)
      {
        Vector2 pos = Exclamation.anchoredPosition;
        pos.y = ExclamationCurve.Evaluate(Time.time/ExclamationAnimationTime);
        Exclamation.anchoredPosition = pos;
      }
    }
  }
}
