/*
 * Moves an FRect through a ByteReader or ByteWriter, so reads must take the corners in the same
 * order writes emit them.
 */
namespace Common.Geometry {
	using Common.Nexus;

	/// <summary>
	/// X1, Y1, X2, Y2, each as an FInt.
	/// </summary>
	public static class FRectIo {
		public static FRect ReadFRect(this ByteReader reader) {
			var x1 = reader.ReadFInt();
			var y1 = reader.ReadFInt();
			var x2 = reader.ReadFInt();
			// The fourth read is safe inline, because C# evaluates arguments left to right, after
			// x2.
			return FRect.FromCorners(x1, y1, x2, reader.ReadFInt());
		}

		public static void WriteFRect(this ByteWriter writer, FRect value) {
			writer.WriteFInt(value.X1);
			writer.WriteFInt(value.Y1);
			writer.WriteFInt(value.X2);
			writer.WriteFInt(value.Y2);
		}
	}
}
