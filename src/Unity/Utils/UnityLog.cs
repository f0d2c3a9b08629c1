/*
 * Adapts a logger interface onto the engine console. Each typed overload packs its arguments into
 * an object array and passes it, with a fixed level, to one private Write. Write filters by the
 * level given at construction, prefixes the logger's name and formats the text. Factory yields a
 * delegate that builds one logger per name, all sharing one level.
 */
using System;
using Common.Nexus;
using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Declaration order is the ranking that every comparison below uses, Debug lowest and Fatal
	/// highest; reordering changes which messages pass and which console call each reaches.
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}

	/// <summary>
	/// ILogger over the engine's Debug log: Debug and Info go to Debug.Log, Warn to
	/// Debug.LogWarning, Error and Fatal to Debug.LogError. Messages below the level are dropped.
	/// </summary>
	public class UnityLog : ILogger
	{
		private readonly string _name;
		/// <summary>
		/// The threshold: with Warn, Debug and Info calls are dropped while Warn, Error and Fatal
		/// are written.
		/// </summary>
		private readonly LogLevel _level;

		public UnityLog(string name, LogLevel level)
		{
			_name = name;
			_level = level;
		}

		/// <summary>
		/// The returned lambda captures level, so each name passed to it gets a new UnityLog at
		/// that same threshold.
		/// </summary>
		public static LogMaker.Factory Factory(LogLevel level)
		{
			return name => new UnityLog(name, level);
		}

		public bool IsDebugEnabled
		{
			// True only when the threshold is Debug itself.
			get { return _level <= LogLevel.Debug; }
		}

		public bool IsInfoEnabled
		{
			// True for a threshold of Debug or Info.
			get { return _level <= LogLevel.Info; }
		}

		/// <summary>
		/// Overloads without arguments pass null, so the text is written as given and never goes
		/// through string.Format; literal braces in it are kept.
		/// </summary>
		public void Debug(string format) { Write(LogLevel.Debug, format, null); }
		public void Debug<TArg1>(string format, TArg1 arg1) { Write(LogLevel.Debug, format, new object[] { arg1 }); }
		public void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write(LogLevel.Debug, format, new object[] { arg1, arg2 }); }
		public void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write(LogLevel.Debug, format, new object[] { arg1, arg2, arg3 }); }
		public void Debug(string format, params object[] args) { Write(LogLevel.Debug, format, args); }

		public void Info(string format) { Write(LogLevel.Info, format, null); }
		public void Info<TArg1>(string format, TArg1 arg1) { Write(LogLevel.Info, format, new object[] { arg1 }); }
		public void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write(LogLevel.Info, format, new object[] { arg1, arg2 }); }
		public void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write(LogLevel.Info, format, new object[] { arg1, arg2, arg3 }); }
		public void Info(string format, params object[] args) { Write(LogLevel.Info, format, args); }

		/// <summary>
		/// Joins the message, ": " and the exception's string form, and passes null arguments so
		/// braces inside the exception text are not read as placeholders.
		/// </summary>
		public void Warn(Exception exc, string message) { Write(LogLevel.Warn, message + ": " + exc, null); }
		public void Warn(string format) { Write(LogLevel.Warn, format, null); }
		public void Warn<TArg1>(string format, TArg1 arg1) { Write(LogLevel.Warn, format, new object[] { arg1 }); }
		public void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write(LogLevel.Warn, format, new object[] { arg1, arg2 }); }
		public void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write(LogLevel.Warn, format, new object[] { arg1, arg2, arg3 }); }
		public void Warn(string format, params object[] args) { Write(LogLevel.Warn, format, args); }

		public void Error(Exception exc, string message) { Write(LogLevel.Error, message + ": " + exc, null); }
		public void Error(string format) { Write(LogLevel.Error, format, null); }
		public void Error<TArg1>(string format, TArg1 arg1) { Write(LogLevel.Error, format, new object[] { arg1 }); }
		public void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write(LogLevel.Error, format, new object[] { arg1, arg2 }); }
		public void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write(LogLevel.Error, format, new object[] { arg1, arg2, arg3 }); }
		public void Error(string format, params object[] args) { Write(LogLevel.Error, format, args); }

		public void Fatal(Exception exc, string message) { Write(LogLevel.Fatal, message + ": " + exc, null); }
		public void Fatal(string format) { Write(LogLevel.Fatal, format, null); }
		public void Fatal<TArg1>(string format, TArg1 arg1) { Write(LogLevel.Fatal, format, new object[] { arg1 }); }
		public void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2) { Write(LogLevel.Fatal, format, new object[] { arg1, arg2 }); }
		public void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3) { Write(LogLevel.Fatal, format, new object[] { arg1, arg2, arg3 }); }
		public void Fatal(string format, params object[] args) { Write(LogLevel.Fatal, format, args); }

		private void Write(LogLevel level, string format, object[] args)
		{
			if(level < _level)
				return;
			// For example, name "Net", format "x={0}" and arguments {5} give "[Net] x=5". A
			// placeholder index beyond the arguments makes string.Format throw a FormatException.
			var text = "[" + _name + "] " + (args == null ? format : string.Format(format, args));
			// Error and Fatal are the top two levels, so both reach LogError.
			if(level >= LogLevel.Error)
				UnityEngine.Debug.LogError(text);
			else if(level == LogLevel.Warn)
				UnityEngine.Debug.LogWarning(text);
			else
				UnityEngine.Debug.Log(text);
		}
	}
}
