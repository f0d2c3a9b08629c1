namespace Common.Nexus {
	using System;

	/// <summary>
	/// An ObjectId tagged with its object kind (the integer value of the model's ObjectKind).
	/// </summary>
	public struct FullObjectId : IEquatable<FullObjectId> {
		public readonly int Kind;
		public readonly ObjectId Id;

		public FullObjectId(int kind, ObjectId id) {
			Kind = kind;
			Id = id;
		}

		public bool Equals(FullObjectId other) {
			return Kind == other.Kind && Id == other.Id;
		}

		public override bool Equals(object obj) {
			return obj is FullObjectId && Equals((FullObjectId) obj);
		}

		public override int GetHashCode() {
			return (Kind * 397) ^ Id.GetHashCode();
		}

		public static bool operator ==(FullObjectId a, FullObjectId b) {
			return a.Equals(b);
		}

		public static bool operator !=(FullObjectId a, FullObjectId b) {
			return !a.Equals(b);
		}

		public override string ToString() {
			return Kind + ":" + Id;
		}
	}
}
