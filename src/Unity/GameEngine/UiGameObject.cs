/*
 * Wraps a UI RectTransform and keeps a 3D model parented to it and fitted inside it. Assigning
 * Root records its size, calls SizeChanged and attaches a Helper that reports later dimension
 * changes back through UpdateSize. SizeChanged re-inscribes the model using the stored bounds.
 * Hide and Reinit let a cached instance be switched off and brought back without a model.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Utils;

namespace Unity.GameEngine {
    public class UiGameObject : IUiCacheable {
        private RectTransform _root;
        protected Bounds _modelBounds;
        private Vector2 _rootSize;

        public GameObject Model { get; protected set; }

        public RectTransform Root {
            get { return _root; }
            set {
                _root = value;
                _rootSize = _root.rect.size;
                SizeChanged(_rootSize);
                // The Helper keeps a back reference so Unity's layout callback can reach this
                // instance's UpdateSize.
                _root.gameObject.AddComponent<Helper>().Owner = this;
            }
        }

        internal class Helper : UIBehaviour {
            internal UiGameObject Owner;

            protected override void OnRectTransformDimensionsChange() {
                var rect = this.RectTransform();
                if (rect != null) Owner.UpdateSize(rect.rect.size);
            }
        }

        /// <summary>
        /// Root must already be set, because the model is parented to it. When bounds is null they
        /// are computed by PrepareForInscription, and the stored value is reused on every later
        /// resize.
        /// </summary>
        public virtual void SetModel(GameObject obj, Bounds? bounds = null) {
            if (Model != null) UnityEngine.Object.Destroy(Model);
            Model = obj;
            if (Model != null) {
                _modelBounds = bounds ?? Model.PrepareForInscription();
                Model.transform.SetParent(Root, false);
                Model.InscribeInParent(_modelBounds);
                Model.transform.localRotation = Quaternion.Euler(-20, 45, -20);
            }
        }

        protected virtual void SizeChanged(Vector2 newSize) {
            if (Model != null) Model.InscribeInParent(_modelBounds);
        }

        /// <summary>
        /// Comparing with the last known size means repeated layout callbacks with unchanged
        /// dimensions don't re-inscribe the model.
        /// </summary>
        internal void UpdateSize(Vector2 newSize) {
            if (_rootSize != newSize) {
                _rootSize = newSize;
                SizeChanged(newSize);
            }
        }

        public void Hide() {
            Root.gameObject.SetActive(false);
            if (Model != null) Model.SetActive(false);
        }

        public virtual void Reinit() {
            // Activate again, so we can reuse cached instances of prefabs.
            Root.gameObject.SetActive(true);
            SetModel(null);     // this will delete current model
        }
    }
}
