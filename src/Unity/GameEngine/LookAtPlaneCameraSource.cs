/*
 * Places a camera on a sphere of radius Distance around Center and aims it at Center, with Angle
 * as elevation and Rotation as heading around the vertical axis, both in radians.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public struct LookAtPlaneCameraSource
	{
		public Vector3 Center;
		public float Angle;
		public float Distance;
		public float Rotation;

		public void Setup(Camera camera)
		{
			var direction = new Vector3();

			var sangle = Distance*Mathf.Cos(Angle);
			direction.x = -sangle*Mathf.Cos(Rotation);
			direction.y = -Distance*Mathf.Sin(Angle);
			direction.z = -sangle*Mathf.Sin(Rotation);

			camera.transform.rotation = Quaternion.LookRotation(direction);
			camera.transform.position = Center - direction;
		}
	}
}
