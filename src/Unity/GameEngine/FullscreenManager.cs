using UnityEngine;

namespace Unity.GameEngine
{
	/// <summary>
	/// Whether the game fills the screen; a purchase dialog of a social network needs it off.
	/// </summary>
	public static class FullscreenManager
	{
		public static bool Fullscreen
		{
			get { return Screen.fullScreen; }
			set { Screen.fullScreen = value; }
		}
	}
}
