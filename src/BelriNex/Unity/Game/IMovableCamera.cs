/*
 * A camera that raises height changes and can look at a position, returning a bool.
 */
using System;
using Common.Geometry;

namespace BelriNex.Unity.Game
{
	public interface IMovableCamera
	{
		event Action<float> HeightChanged;
		bool LookAtPos(FVector pos);
	}
}
