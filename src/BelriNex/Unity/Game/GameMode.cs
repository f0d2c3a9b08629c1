/*
 * Client run modes, with Debug at zero.
 */
namespace BelriNex.Unity.Game
{
	public enum GameMode
	{
		Debug,
		Editor,
		Release,
		AdminEnter
	}
}
