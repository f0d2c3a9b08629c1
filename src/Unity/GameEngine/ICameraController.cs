using UnityEngine;

namespace Unity.GameEngine
{
	public interface ICameraController
	{
		Transform CameraTransform { get; }
		Camera CameraRaw { get; }

		/// <summary>
		/// Moves the camera by a user gesture. False when the move was limited, so gesture start
		/// points must be measured again.
		/// </summary>
		bool UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY = 0, float rotateAroundX = 0);
	}
}
