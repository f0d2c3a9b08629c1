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

		/// <summary>
		/// How far the camera is turned from the default heading, in degrees (0 to 180), rounded to
		/// 1/precision.
		/// </summary>
		public static float DeltaRotationAbs(int precision){
			var euler = Share.Graphics.Camera3D.CameraTransform.localRotation.eulerAngles;
			return Round (Mathf.Abs (Mathf.DeltaAngle (GameGraphics.DefaultCameraRotation.eulerAngles.y, euler.y)), precision);
		}

		/// <summary>
		/// How far the camera is tilted from the default tilt, in degrees, rounded to 1/precision.
		/// </summary>
		public static float DeltaTiltAbs(int precision){
			var euler = Share.Graphics.Camera3D.CameraTransform.localRotation.eulerAngles;
			return Round (Mathf.Abs (Mathf.DeltaAngle (GameGraphics.DefaultCameraRotation.eulerAngles.x, euler.x)), precision);
		}

		/// <summary>
		/// The camera's distance to the ground along its view less the distance ToDefault gives,
		/// rounded to 1/precision: positive when zoomed out, negative when zoomed in.
		/// </summary>
		public static float DeltaZoom(int precision){
			Transform camera = Share.Graphics.Camera3D.CameraTransform;
			float start = global::Unity.GameEngine.CameraMover.CameraHeightStart / Mathf.Abs ((GameGraphics.DefaultCameraRotation * Vector3.forward).y);
			float current = camera.position.y / Mathf.Abs (camera.forward.y);
			return Round (current - start, precision);
		}

		private static float Round(float value, int precision){
			return Mathf.Round (value * precision) / precision;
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
