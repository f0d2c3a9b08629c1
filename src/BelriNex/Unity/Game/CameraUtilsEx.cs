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

		/// <summary>
		/// How far the camera is turned about the vertical from the default, as a share of a half
		/// turn times scale: 45 degrees off with scale 10000 gives 2500.
		/// </summary>
		public static int DeltaRotationAbs(int scale){
			var yaw = Mathf.DeltaAngle (GameGraphics.DefaultCameraRotation.eulerAngles.y, Share.Graphics.Camera3D.CameraTransform.localRotation.eulerAngles.y);
			return (int)(Mathf.Abs (yaw) / 180f * scale);
		}

		/// <summary>
		/// How far the camera is tilted from the default, as a share of a right angle times scale.
		/// </summary>
		public static int DeltaTiltAbs(int scale){
			var pitch = Mathf.DeltaAngle (GameGraphics.DefaultCameraRotation.eulerAngles.x, Share.Graphics.Camera3D.CameraTransform.localRotation.eulerAngles.x);
			return (int)(Mathf.Abs (pitch) / 90f * scale);
		}

		/// <summary>
		/// The camera height against the start height, times scale: positive when zoomed out,
		/// negative when zoomed in. Height 33 against 22 with scale 10000 gives 5000.
		/// </summary>
		public static int DeltaZoom(int scale){
			var start = global::Unity.GameEngine.CameraMover.CameraHeightStart;
			return (int)((Share.Graphics.Camera3D.CameraTransform.localPosition.y - start) / start * scale);
		}
	}
}
