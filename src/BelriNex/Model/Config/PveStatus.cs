/*
 * PvE map states, as reported by IPveMap.Status, with Idle at zero.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public enum PveStatus
	{
		Idle,
		Sail,
		Fight,
		Explore,
		Return,
		Work,
	}
}
