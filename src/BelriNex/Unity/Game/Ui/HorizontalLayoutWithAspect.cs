using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Lays its active children out in one row, each as high as the own rect less the padding and
    /// aspect times as wide, and widens itself to hold them.
    /// </summary>
    public class HorizontalLayoutWithAspect : LayoutGroup
    {
        public float aspect = 1f;
        public float spacing;

        protected virtual void LateUpdate()
        {
            var rectTransform = transform as RectTransform;
            if (rectTransform == null)
            {
                return;
            }

            var height = rectTransform.rect.height - padding.top - padding.bottom;
            var width = height * aspect;
            var x = (float)padding.left;
            var count = 0;
            for (var i = 0; i < rectTransform.childCount; i++)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                {
                    continue;
                }
                child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, x, width);
                child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, padding.top, height);
                x += width + spacing;
                count++;
            }

            var total = x - (count > 0 ? spacing : 0) + padding.right;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, total);
        }
    }
}
