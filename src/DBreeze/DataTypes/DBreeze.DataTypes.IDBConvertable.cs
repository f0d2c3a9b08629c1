namespace DBreeze.DataTypes {
	/// <summary>
	/// Is implemented from all basic value types
	/// </summary>
	internal interface IDBConvertable {
		/// <summary>
		/// Byte form in both directions: GetBytes returns it and SetBytes loads it into this value.
		/// </summary>
		byte[] GetBytes();
		void SetBytes(byte[] bt);
	}
}
