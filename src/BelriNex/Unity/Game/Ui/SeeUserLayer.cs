/*
 * UI layer over another user's base view, offering back, ratings and camera reset buttons and
 * showing the viewed user's label.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;

    using global::Unity.GameEngine;

    using global::Common.Nexus;

    using BelriNex.Unity.Game.Components;

    public class SeeUserLayer : UiLayerBase
    {
        public UserLabelScript User;
        public GameObject Preloader;
        public GameObject ResetCamera;

        /// <summary>
        /// The layer closes without a close animation.
        /// </summary>
        protected override bool HaveCloseAnimation
        {
            get
            {
                return false;
            }
        }

        public void SetUserId(ObjectId id)
        {
            User.SetUser(id);
        }

        public void Update()
        {
            // Checked every frame, so the reset button appears only while the camera is rotated.
            ResetCamera.SetActive(CameraUtilsEx.Rotated);
        }

        public void OnBackButtonClick()
        {
            Scene.Close();
        }

        public void OnRatings()
        {
            Share.PrimaryScenes.ShowRatings();
        }

        public void OnResetCamera()
        {
            CameraUtilsEx.ToDefault();
        }
    }
}
