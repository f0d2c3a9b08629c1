/*
 * A resource count with its price.
 */
namespace BelriNex.Model.Config
{
	public struct ResourcePrice
	{
		public int Count;
		public int Price;
	}
}
