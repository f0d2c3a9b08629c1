namespace Common.Nexus {
	using System;

	/// <summary>
	/// Marks the format version in which a field (and the fields after it) entered the versioned
	/// layout, and the version that dropped it; 0 means it is still written.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class VersionAttribute : Attribute {
		public VersionAttribute(int added, int removed) {
			Added = added;
			Removed = removed;
		}

		public int Added { get; private set; }
		public int Removed { get; private set; }
	}
}
