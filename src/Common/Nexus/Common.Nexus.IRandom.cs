/*
 * Random integer source with overloads taking no bound, an upper bound, or both bounds.
 */
namespace Common.Nexus {
	public interface IRandom {
		int Next();
		int Next(int max);
		int Next(int min, int max);
	}
}
