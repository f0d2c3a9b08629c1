using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// What the game runs on, from Application.platform.
	/// </summary>
	public static class Platform
	{
		public static bool Editor
		{
			get { return Application.isEditor; }
		}

		public static bool Mobile
		{
			get { return Application.isMobilePlatform; }
		}

		public static bool MobileWithEditor
		{
			get { return Mobile || Editor; }
		}

		public static bool StandaloneWithEditor
		{
			get { return !Mobile; }
		}
	}
}
