/*
 * An obstacle description id paired with its FVector position.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public struct InitialObstacle
	{
		public int Description;
		public FVector Position;
	}
}
