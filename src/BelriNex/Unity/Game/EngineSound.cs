/*
 * Engine sound ids: Unknown is zero, Builder is 11 and Obstacle is 21.
 */
namespace BelriNex.Unity.Game
{
	public enum EngineSound
	{
		Unknown,
		Builder = 11,
		Obstacle = 21,
	}
}
