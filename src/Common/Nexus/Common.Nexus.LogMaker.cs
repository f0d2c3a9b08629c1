namespace Common.Nexus {
	using System;

	public static class LogMaker {
		/// <summary>
		/// Makes the logger for a name, usually a class name.
		/// </summary>
		public delegate ILogger Factory(string name);

		public static ILogger GetClassLogger(this Factory factory, Type type) {
			return GetClassLogger(factory, type.FullName);
		}

		/// <summary>
		/// A null factory gives the console logger, so code built without one still logs.
		/// </summary>
		public static ILogger GetClassLogger(this Factory factory, string name) {
			return factory != null ? factory(name) : new ConsoleLogger(name);
		}
	}
}
