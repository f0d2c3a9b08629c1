/*
 * Plain data pairing a storage percentage with a limit, with a readable ToString.
 */
namespace BelriNex.Model.Config
{
	public struct LootCap
	{
		public int StoragePercent;
		public int Limit;

		public override string ToString()
		{
			return string.Format("{{StoragePercent: {0}, Limit: {1}}}", StoragePercent, Limit);
		}
	}
}
