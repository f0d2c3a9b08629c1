namespace Common.Nexus {
	using System;

	/// <summary>
	/// Id of a server object: a 32-bit high part (a kind or a group, 0 for plain ids) and a 64-bit
	/// low part. None is all zero; a negative low part, as in Bad, marks an invalid id.
	/// </summary>
	[Serializable]
	public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>, IComparable {
		public static readonly ObjectId None = new ObjectId(0, 0L);
		public static readonly ObjectId Bad = new ObjectId(0, -1L);

		private readonly int _hi;
		private readonly long _lo;

		public ObjectId(long value) : this(0, value) {
		}

		public ObjectId(int hi, long lo) {
			_hi = hi;
			_lo = lo;
		}

		public ObjectId(int hi, int lo) : this(hi, (long) lo) {
		}

		public int Hi {
			get { return _hi; }
		}

		public long Lo {
			get { return _lo; }
		}

		/// <summary>
		/// The low part, which is the whole id for plain ids.
		/// </summary>
		public long Value {
			get { return _lo; }
		}

		public bool Empty {
			get { return _hi == 0 && _lo == 0; }
		}

		public bool Invalid {
			get { return _lo < 0; }
		}

		/// <summary>
		/// Neither empty nor invalid.
		/// </summary>
		public bool Valid {
			get { return !Empty && !Invalid; }
		}

		public bool Equals(ObjectId other) {
			return _hi == other._hi && _lo == other._lo;
		}

		public override bool Equals(object obj) {
			return obj is ObjectId && Equals((ObjectId) obj);
		}

		public override int GetHashCode() {
			return (_hi * 397) ^ _lo.GetHashCode();
		}

		public int CompareTo(ObjectId other) {
			var c = _hi.CompareTo(other._hi);
			return c != 0 ? c : _lo.CompareTo(other._lo);
		}

		int IComparable.CompareTo(object obj) {
			return CompareTo((ObjectId) obj);
		}

		public static bool operator ==(ObjectId a, ObjectId b) {
			return a.Equals(b);
		}

		public static bool operator !=(ObjectId a, ObjectId b) {
			return !a.Equals(b);
		}

		/// <summary>
		/// The low part alone for plain ids, otherwise "hi.lo"; ObjectIdUtils.ParseObjectId reads
		/// both forms back.
		/// </summary>
		public override string ToString() {
			return _hi == 0 ? _lo.ToString() : _hi + "." + _lo;
		}
	}
}
