/*
 * Swaps the screenshot background for a 3D plane textured with the same screenshot. Enable creates
 * the plane once, fits it to the main camera's view and parents it to the scene root. Disable
 * hides and detaches the plane but keeps it for the next Enable. UpdateTransform can be called
 * again to refit the plane after the camera changes.
 */
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class UiBackground3D
    {
        private static GameObject _backgroundPlane;
        private static MeshRenderer _renderer;

        public static void Enable(global::Unity.GameEngine.SceneBase scene)
        {
            global::Unity.GameEngine.ISceneBackground back = Share.Scenes.BackScreenshot;
            back.Active = false;

            if (_backgroundPlane == null)
            {
                _backgroundPlane = GameObject.Instantiate(Share.PrefabLinks.UiBackground3DPrefab);
                _renderer = _backgroundPlane.GetComponent<MeshRenderer>();
            }

            UpdateTransform();
            _renderer.material.mainTexture = back.CurrentScreenshot;

            _backgroundPlane.transform.parent = scene.Root.transform;
            _backgroundPlane.SetActive(true);
        }

        public static void UpdateTransform()
        {
            if (_backgroundPlane == null)
            {
                return;
            }

            Camera camera = Camera.main;

            // The plane sits halfway between the clip planes; near 0.3 and far 1000 give 500.15.
            // The viewport corners (0,0) and (1,1) at that depth give its bounds.
            float distance = Mathf.Lerp(camera.nearClipPlane, camera.farClipPlane, 0.5f);
            Vector3 from = camera.ViewportToWorldPoint(new Vector3(0f, 0f, distance));
            Vector3 to = camera.ViewportToWorldPoint(new Vector3(1f, 1f, distance));

            // Size is measured in camera space so width and height lie along the view axes; Abs
            // keeps both positive.
            Vector3 wh = camera.transform.InverseTransformPoint(to) - camera.transform.InverseTransformPoint(from);

            _backgroundPlane.transform.position = (from + to) * 0.5f;
            _backgroundPlane.transform.localScale = new Vector3(Mathf.Abs(wh.x), Mathf.Abs(wh.y), 1);
            // Turns the plane to face along the direction from the camera to its centre.
            _backgroundPlane.transform.localRotation = Quaternion.LookRotation(_backgroundPlane.transform.position - camera.transform.position);
        }

        public static void Disable()
        {
            if (_backgroundPlane != null)
            {
                _backgroundPlane.SetActive(false);
                _backgroundPlane.transform.parent = null;
                _renderer.material.mainTexture = null;
            }
        }
    }
}
