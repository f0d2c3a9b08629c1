using UnityEngine;

namespace Unity.GameEngine
{
	/// <summary>
	/// The picture behind transparent scenes: a capture of the last scene that generated one.
	/// </summary>
	public interface ISceneBackground
	{
		bool Active { get; set; }
		Texture CurrentScreenshot { get; }
		void CaptureScreenshot();
	}
}
