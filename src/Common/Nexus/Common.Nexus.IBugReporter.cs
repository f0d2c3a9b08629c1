/*
 * Takes a single message string to report.
 */
namespace Common.Nexus {
	public interface IBugReporter {
		void Report(string message);
	}
}
