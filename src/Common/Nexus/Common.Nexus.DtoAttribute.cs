namespace Common.Nexus {
	using System;

	/// <summary>
	/// Marks a plain data type that travels on the wire or in storage.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class DtoAttribute : Attribute {
	}
}
