/*
 * Login modes, with Default at zero and SocialAuto at three.
 */
namespace BelriNex.Unity.Game
{
	public enum AuthMode
	{
		Default,
		VK,
		Odnoklassniki,
		SocialAuto,
	}
}
