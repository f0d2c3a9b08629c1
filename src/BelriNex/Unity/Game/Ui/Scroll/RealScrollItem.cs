/*
 * Base component for a visible scroll row that displays a content object. Setting Content stores
 * the value and calls ApplyContent straight away. Init caches the RectTransform, GameObject and
 * Transform, which stay null until it runs. ResetSize waits for the end of the frame before
 * passing the rect's size on.
 */
using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public abstract class RealScrollItem<TVirtualItem> : MonoBehaviour where TVirtualItem : IScrollItemContent
    {
        private TVirtualItem _content;

        public virtual TVirtualItem Content
        {
            get { return _content; }
            set
            {
                _content = value;
                ApplyContent();
            }
        }

        protected abstract void ApplyContent();

        public RectTransform Rect { get; private set; }

        public GameObject GameObject { get; private set; }

        public Transform Transform { get; private set; }

        public virtual void Init()
        {
            Rect = GetComponent<RectTransform>();
            GameObject = gameObject;
            Transform = transform;
        }

        /// <summary>
        /// The size goes to item only when the row is still active in the hierarchy and item isn't
        /// null, but onDone runs in every case.
        /// </summary>
        protected IEnumerator ResetSize(IResizableScrollItem item, System.Action onDone = null)
        {
            yield return new WaitForEndOfFrame();

            if (GameObject.activeInHierarchy && item != null)
                item.ResetSize(Rect.rect.width, Rect.rect.height);

            if (onDone != null)
                onDone();
        }
    }
}
