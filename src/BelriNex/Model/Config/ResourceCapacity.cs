/*
 * The capacity amount for one resource kind.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public struct ResourceCapacity
	{
		public ResourceId Resource;
		public int Capacity;
	}
}
