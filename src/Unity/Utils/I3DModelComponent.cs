using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// The part of an object's container that holds its 3D model; icons and targets attach to its
	/// Root.
	/// </summary>
	public interface I3DModelComponent : IComponent
	{
		GameObject Root { get; }
		GameObject Model { get; }

		/// <summary>
		/// Whether some renderer of the model is visible to a camera.
		/// </summary>
		bool ModelVisible();
	}
}
