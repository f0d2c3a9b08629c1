/*
 * A treasure given as a percent of one resource kind.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public struct TreasureInfo
	{
		public int Percent;
		public ResourceId Resource;
	}
}
