/*
 * Extends IBugReporter with a report that carries an extra string.
 */
namespace Common.Net {
	using Common.Nexus;
	
	public interface IBugEvents : IBugReporter {
		void BugReportEx(string message, string extra);
	}
}
