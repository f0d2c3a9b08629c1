/*
 * Defines logging at five levels, Debug, Info, Warn, Error and Fatal, each with a plain format,
 * one to three generic arguments and a params array. Only Debug and Info expose an enabled flag,
 * while Warn, Error and Fatal each add an overload that takes an Exception and a message.
 */
namespace Common.Nexus {
	using System;
	
	public interface ILogger {
		// Debug
		bool IsDebugEnabled {
			get;
		}
		
		void Debug(string format);
		/// <summary>
		/// The generic overloads pass arguments without packing them into an object array, so value
		/// types are not boxed at the call; the params form handles four or more arguments.
		/// </summary>
		void Debug<TArg1>(string format, TArg1 arg1);
		void Debug<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
		void Debug<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
		void Debug(string format, params object[] args);
		
		// Info
		bool IsInfoEnabled {
			get;
		}
		
		void Info(string format);
		void Info<TArg1>(string format, TArg1 arg1);
		void Info<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
		void Info<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
		void Info(string format, params object[] args);
		
		// Warn
		void Warn(Exception exc, string message);
		void Warn(string format);
		void Warn<TArg1>(string format, TArg1 arg1);
		void Warn<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
		void Warn<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
		void Warn(string format, params object[] args);
		
		// Error
		void Error(Exception exc, string message);
		void Error(string format);
		void Error<TArg1>(string format, TArg1 arg1);
		void Error<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
		void Error<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
		void Error(string format, params object[] args);
		
		// Fatal
		void Fatal(Exception exc, string message);
		void Fatal(string format);
		void Fatal<TArg1>(string format, TArg1 arg1);
		void Fatal<TArg1, TArg2>(string format, TArg1 arg1, TArg2 arg2);
		void Fatal<TArg1, TArg2, TArg3>(string format, TArg1 arg1, TArg2 arg2, TArg3 arg3);
		void Fatal(string format, params object[]args);
	}
}
