/*
 * Renders a single 3D model through one shared camera into a RenderTexture shown by a RawImage.
 * Init must run first: it instantiates the camera prefab and adopts the camera's target texture.
 * SetModel sizes the texture to the image, parents the model under the camera root on the UI
 * layer, and scales and positions it to fill the view. Update recreates the texture when it is no
 * longer created, and Enabled switches the whole rig on or off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils;

namespace Unity.GameEngine {
    public static class UiModelRendererSimple {
        /// <summary>
        /// Limits upscaling, so a small model is enlarged at most 1.4 times.
        /// </summary>
        private const float MaxScale = 1.4f;

        private static GameObject _root;
        private static Camera _camera;
        private static GameObject _model;
        private static RenderTexture _rt;

        private static readonly Quaternion DefRotation = Quaternion.Euler(-20, -45, 20);

        /// <summary>
        /// Before Init the setter leaves the root untouched. Disabling also discards the texture
        /// contents.
        /// </summary>
        public static bool Enabled {
            get { return _root != null && _root.activeSelf; }
            set {
                if (_root != null && _root.activeSelf != value) _root.SetActive(value);
                if (!value && _rt != null) _rt.DiscardContents();
            }
        }

        public static void Init(GameObject prefab) {
            _root = UnityEngine.Object.Instantiate(prefab);
            _root.name = "UiModelRendererSimple";
            _camera = _root.GetComponent<Camera>();
            _rt = _camera.targetTexture;
            Enabled = false;
        }

        /// <summary>
        /// A null model only disables rendering; the previous model is left in place.
        /// </summary>
        public static void SetModel(RawImage image, GameObject model, float canvasScale) {
            if (model == null) {
                Enabled = false;
                return;
            } else Enabled = true;

            var rt = image.rectTransform.GetSize(); // Get size in real pixels, not relative to canvas.
            // Example: a 200x150 image doubles to 400x300, and with canvasScale 1.5 gives a
            // 600x450 texture. Each side is clamped to the range 64 to 1024.
            if (rt.x < 256 || rt.y < 256) rt *= 2;  // Hack for low resolution RawImages.
            var textureWidth = Mathf.Max(64, Mathf.Min(1024, Mathf.RoundToInt(rt.x * canvasScale)));
            var textureHeight = Mathf.Max(64, Mathf.Min(1024, Mathf.RoundToInt(rt.y * canvasScale)));
            image.texture = CreateTexture(textureWidth, textureHeight);
            _camera.aspect = rt.x / rt.y;

            // Passing the model that is already shown refits it without destroying it.
            if (_model != null && _model != model) UnityEngine.Object.Destroy(_model);
            _model = model;
            _model.transform.SetParent(_root.transform, false);
            _model.SetLayer(UiLayerManager.UiLayer);
            SetModelPosition();
        }

        public static void Update() {
            if (_root == null || !_root.activeInHierarchy || _rt == null) return;
            // The camera is detached while the texture is recreated, then reattached so that it
            // renders into the new texture.
            if (!_rt.IsCreated()) {
                _camera.targetTexture = null;
                _rt.Create();
                _camera.targetTexture = _rt;
            }
        }

        private static RenderTexture CreateTexture(int textureWidth, int textureHeight) {
            // Reusing a texture of matching size avoids a new allocation when SetModel is called
            // again for the same image.
            if (_rt != null && _rt.IsCreated() && _rt.width == textureWidth && _rt.height == textureHeight) return _rt;

            var oldRt = _rt;
            _rt = new RenderTexture(textureWidth, textureHeight, 16, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
            _rt.antiAliasing = 2;
            _rt.generateMips = false;
            _camera.targetTexture = _rt;
            if (oldRt != null) oldRt.Release(); // We release after handing off the object to avoid fragmenting the memory.
            return _rt;
        }

        /// <summary>
        /// Resetting the transform makes CalcBounds measure the model unrotated and at unit scale.
        /// </summary>
        private static void SetModelPosition() {
            if (_model == null) return;

            var modelTransform = _model.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localRotation = Quaternion.identity;
            modelTransform.localScale = Vector3.one;

            // Measure the model while in the default position
            var modelBounds = _model.CalcBounds();

            // Rotate the model for final position
            modelTransform.localRotation = DefRotation;

            // Remember top level bounds
            var extents = modelBounds.extents;
            // Offsets the test corners so they surround the bounds center rather than the model's
            // pivot.
            var target = modelBounds.center - modelTransform.position;
            // Each pair of vectors represent corner pairing to test the camera's fit on X and Y (respectively)
            var xCorner1 = new Vector3(extents.x, -extents.y, -extents.z) + target;
            var xCorner2 = new Vector3(-extents.x, -extents.y, extents.z) + target;
            var yCorner2 = new Vector3(extents.x, extents.y / 4, extents.z) + target; // Y has a bug where rotation screws it up.
            var yCorner1 = new Vector3(-extents.x, -extents.y, -extents.z) + target;

            // Get where camera's view frustum is at a certain depth
            var depth = Mathf.Lerp(_camera.nearClipPlane, _camera.farClipPlane, 0.7f);
            var bottomLeft = _camera.ViewportToWorldPoint(new Vector3(0, 0, depth));
            var topRight = _camera.ViewportToWorldPoint(new Vector3(1, 1, depth));
            var centerVP = _camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, depth));

            // Compute a scale that will fit the object's corners in the frustum
            var xScale = Mathf.Abs((topRight.x - bottomLeft.x) / (modelTransform.TransformPoint(xCorner1).x - modelTransform.TransformPoint(xCorner2).x));
            var yScale = Mathf.Abs((topRight.y - bottomLeft.y) / (modelTransform.TransformPoint(yCorner2).y - modelTransform.TransformPoint(yCorner1).y));
            // The smaller scale makes both axes fit. For example, xScale 2.0 and yScale 1.2 give
            // 1.2, and if both exceed 1.4 the scale is capped at 1.4.
            var scale = Mathf.Min(xScale, yScale);
            if (scale > MaxScale) scale = MaxScale;
            modelTransform.localScale = new Vector3(scale, scale, scale);

            // Compute new position of the model
            var center = modelTransform.TransformPoint(Mathf.Lerp(xCorner2.x, xCorner1.x, 0.5f), Mathf.Lerp(yCorner1.y, yCorner2.y, 0.5f), Mathf.Lerp(yCorner1.z, yCorner2.z, 0.5f));
            var positionDelta = centerVP - center;
            modelTransform.localPosition = positionDelta;
        }
    }
}
