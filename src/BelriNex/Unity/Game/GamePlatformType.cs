/*
 * Platform enum with explicit, non-contiguous values, so a value such as 3 matches no member.
 */
namespace BelriNex.Unity.Game
{
    public enum GamePlatformType
    {
        None = 0,
        Vk = 1,
        Android = 2,
        Ios = 5,
        Gameroom = 7,
        Ok = 9,
        Samsung = 13,
        Amazon = 14,
		Steam = 15,
	}
}
