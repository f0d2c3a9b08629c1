using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game
{
	public static class CameraUtilsEx
	{
		public static bool Rotated {
			get {
				// Always false during the tutorial, whatever the actual rotation.
				return !QuestsUtils.InTutorial () &&
				global::Unity.GameEngine.CameraUtils.IsRotated (GameGraphics.DefaultCameraRotation,Share.Graphics.Camera3D.CameraTransform.localRotation);
			}
		}

		public static void ToDefault(){
			Share.Graphics.Camera3D.MoveTo (GameGraphics.DefaultCameraRotation);
		}

		public static void ToDefault(FVector pos){
			Quaternion q = GameGraphics.DefaultCameraRotation;
			Vector3 direction = q * Vector3.forward;
			// Backs off along the default view direction by height / |direction.y| so the vertical
			// drop equals CameraHeightStart. E.g. y = −0.5 and height 20 give 40 units.
			Vector3 cameraPos = View.Model2View (pos) - direction * (global::Unity.GameEngine.CameraMover.CameraHeightStart / Mathf.Abs (direction.y));
			Share.Graphics.Camera3D.MoveTo (cameraPos,q);
		}
	}
}
