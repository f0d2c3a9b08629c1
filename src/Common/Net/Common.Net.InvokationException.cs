namespace Common.Net {
	using System;

	/// <summary>
	/// Thrown by a command's implementation to fail it with a given result; handlers pass Result
	/// and Message back to the caller.
	/// </summary>
	public class InvokationException : Exception {
		public InvokationException(InvokationResult result, string message) : base(message) {
			Result = result;
		}

		public InvokationException(InvokationResult result) : this(result, result.ToString()) {
		}

		public InvokationResult Result { get; private set; }
	}
}
