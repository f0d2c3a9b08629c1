namespace Common.Nexus {
	using System;

	/// <summary>
	/// ILogger writing to the console: Info to standard output, Warn and above to standard error;
	/// Debug only when enabled.
	/// </summary>
	internal sealed class ConsoleLogger : ILogger {
		private readonly string _name;
		private readonly bool _debug;

		public ConsoleLogger(string name, bool debug = false) {
			_name = name;
			_debug = debug;
		}

		public bool IsDebugEnabled {
			get { return _debug; }
		}

		public bool IsInfoEnabled {
			get { return true; }
		}

		public void Debug(string format) { if (_debug) Write("DEBUG", format, null); }
		public void Debug<TArg1>(string format, TArg1 arg1) { if (_debug) Write("DEBUG", format, new object[] {arg1}); }
		public void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { if (_debug) Write("DEBUG", format, new object[] {arg1, arg2}); }
		public void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { if (_debug) Write("DEBUG", format, new object[] {arg1, arg2, arg3}); }
		public void Debug(string format, params object[] args) { if (_debug) Write("DEBUG", format, args); }

		public void Info(string format) { Write("INFO", format, null); }
		public void Info<TArg1>(string format, TArg1 arg1) { Write("INFO", format, new object[] {arg1}); }
		public void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("INFO", format, new object[] {arg1, arg2}); }
		public void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("INFO", format, new object[] {arg1, arg2, arg3}); }
		public void Info(string format, params object[] args) { Write("INFO", format, args); }

		public void Warn(Exception exc, string message) { Write("WARN", message + ": " + exc, null); }
		public void Warn(string format) { Write("WARN", format, null); }
		public void Warn<TArg1>(string format, TArg1 arg1) { Write("WARN", format, new object[] {arg1}); }
		public void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("WARN", format, new object[] {arg1, arg2}); }
		public void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("WARN", format, new object[] {arg1, arg2, arg3}); }
		public void Warn(string format, params object[] args) { Write("WARN", format, args); }

		public void Error(Exception exc, string message) { Write("ERROR", message + ": " + exc, null); }
		public void Error(string format) { Write("ERROR", format, null); }
		public void Error<TArg1>(string format, TArg1 arg1) { Write("ERROR", format, new object[] {arg1}); }
		public void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("ERROR", format, new object[] {arg1, arg2}); }
		public void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("ERROR", format, new object[] {arg1, arg2, arg3}); }
		public void Error(string format, params object[] args) { Write("ERROR", format, args); }

		public void Fatal(Exception exc, string message) { Write("FATAL", message + ": " + exc, null); }
		public void Fatal(string format) { Write("FATAL", format, null); }
		public void Fatal<TArg1>(string format, TArg1 arg1) { Write("FATAL", format, new object[] {arg1}); }
		public void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write("FATAL", format, new object[] {arg1, arg2}); }
		public void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write("FATAL", format, new object[] {arg1, arg2, arg3}); }
		public void Fatal(string format, params object[] args) { Write("FATAL", format, args); }

		private void Write(string level, string format, object[] args) {
			string text;
			try {
				text = args == null ? format : string.Format(format, args);
			} catch (FormatException) {
				text = format + " " + string.Join(", ", args);
			}
			var line = level + " " + _name + ": " + text;
			if (level == "DEBUG" || level == "INFO")
				Console.Out.WriteLine(line);
			else
				Console.Error.WriteLine(line);
		}
	}
}
