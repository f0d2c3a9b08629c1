using UnityEngine;

namespace Unity.Utils.Animations
{
	/// <summary>
	/// Spins the object about Axis at Speed degrees per second, ExtraSpeedFactor times faster with
	/// ExtraSpeed on.
	/// </summary>
	public class RotateBySpeed : MonoBehaviour, IExtraSpeedRotateBehaviour
	{
		public Vector3 Axis = Vector3.up;
		public float Speed = 180f;
		public float ExtraSpeedFactor = 3f;

		public bool ExtraSpeed { get; set; }

		public void Update()
		{
			var speed = ExtraSpeed ? Speed * ExtraSpeedFactor : Speed;
			transform.Rotate(Axis, speed * Time.deltaTime);
		}
	}
}
