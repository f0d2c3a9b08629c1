/*
 * Counts per key, and runs keyed generation from a MersenneTwister, reporting success as a bool.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public interface IGenerationContext<in TKey>
	{
		int Count(TKey key);
		bool Generate(TKey key, MersenneTwister random);
	}
}
