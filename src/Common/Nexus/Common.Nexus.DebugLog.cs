namespace Common.Nexus {
	using System;

	/// <summary>
	/// Process-wide logger for code that has no factory at hand. The host replaces Log and routes
	/// Warning to the screen.
	/// </summary>
	public static class DebugLog {
		private static ILogger _log = new ConsoleLogger("DebugLog");

		public static ILogger Log {
			get { return _log; }
			set { _log = value ?? new ConsoleLogger("DebugLog"); }
		}

		/// <summary>
		/// Shows a warning to the user; by default it only goes to Log.
		/// </summary>
		public static Action<string> Warning { get; set; } = s => _log.Warn(s);
	}
}
