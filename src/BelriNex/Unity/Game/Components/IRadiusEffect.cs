/*
 * An effect sized by an outer and an inner float radius.
 */
namespace BelriNex.Unity.Game.Components
{
	public interface IRadiusEffect
	{
		void SetRadius(float radiusOuter, float radiusInner);
	}
}
