/*
 * Exposes one read-only Locked flag.
 */
namespace Common.Objects {
	public interface ILockChecker {
		bool Locked {
			get;
		}
	}
}
