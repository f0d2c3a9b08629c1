namespace DBreeze {
	/// <summary>
	/// EXCLUSIVE is 0, so an unset lock type reads as exclusive.
	/// </summary>
	public enum eTransactionTablesLockTypes {
		/// <summary>
		/// Locks all in a range between begin/end threads
		/// </summary>
		EXCLUSIVE,
		/// <summary>
		/// Locks only a concrete type without translacted in the shared mode
		/// </summary>
		SHARED
	}
}
