/*
 * Provides a scene background that shows a low-resolution snapshot of what the main camera sees,
 * drawn through a RawImage. CaptureScreenshot renders the main camera once into a pooled render
 * texture at a quarter of the screen size. The image keeps that texture until SetEmpty or a later
 * capture. Turning the layer on first calls the injected OtherBacksDisabler callback, so other
 * backgrounds can be switched off before this one shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.GameEngine
{
    [RequireComponent(typeof(RawImage))]
    public class BackingLayer : MonoBehaviour, ISceneBackground
    {
        RawImage _image;

        public void Awake()
        {
            _image = GetComponent<RawImage>();
            // Start with no texture so nothing is shown before the first capture.
            _image.texture = null;
        }


        public bool Active
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                if (value)
                {
                    if (OtherBacksDisabler != null)
                    {
                        OtherBacksDisabler();
                    }
                }
                gameObject.SetActive(value);
            }
        }

        public System.Action OtherBacksDisabler { private get; set; }

        public Texture CurrentScreenshot
        {
            get { return _image.texture; }
        }

        public void CaptureScreenshot()
        {
            var sceneCamera = Camera.main;

            // Reallocate only on the first capture or after a resolution change; otherwise the
            // existing texture is redrawn in place.
            if (_renderTexture == null || _lastSceneWidth != Screen.width || _lastSceneHeight != Screen.height)
            {
                if (_renderTexture != null)
                {
                    // Detach the camera before releasing, so it never targets a texture that was
                    // returned to the pool.
                    sceneCamera.targetTexture = null;
                    RenderTexture.ReleaseTemporary(_renderTexture);
                }

                _lastSceneWidth = Screen.width;
                _lastSceneHeight = Screen.height;

                // Quarter size with a 24-bit depth buffer and 8x antialiasing: a 1920x1080 screen
                // gives a 480x270 texture.
                _renderTexture = RenderTexture.GetTemporary(Screen.width / 4, Screen.height / 4, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
                _image.texture = _renderTexture;
                _image.texture.filterMode = FilterMode.Trilinear;
            }

            sceneCamera.targetTexture = _renderTexture;
            sceneCamera.Render();
            // Restoring a null target lets the main camera draw to the screen again after the
            // one-off render.
            sceneCamera.targetTexture = null;
        }

        public void SetEmpty()
        {
            _image.texture = null;
        }

        private void OnDestroy()
        {
            // Give the temporary texture back to the pool when the layer is destroyed.
            if (_renderTexture != null)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
                _renderTexture = null;
            }
        }

        private int _lastSceneWidth;
        private int _lastSceneHeight;
        private RenderTexture _renderTexture;
    }
}
