/*
 * Map cell content for a PvE mine, holding an id and its resources, with byte serialization.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveMine : ICellContent {
		public int Id;
		public Resources Resources;

		public PveMine() {}

		public override string ToString() {
			return string.Format("{{Id: {0}, Resources: {1}}}", Id, Resources);
		}

		public void Accept(BelriNex.Model.Config.ICellContentVisitor visitor) {
			visitor.Visit(this);
		}
	}

	public static class PveMineIo {
		public static void WritePveMine(this ByteWriter writer, PveMine value) {
			writer.Write7BitEncodedInt(1);
			writer.Write7BitEncodedInt(value.Id);
			writer.WriteResources(value.Resources);
		}

		/// <summary>
		/// The leading format number is read and ignored; the fields are read in the same order the
		/// writer emits them after format 1.
		/// </summary>
		public static PveMine ReadPveMine(this ByteReader reader) {
			reader.Read7BitEncodedInt();
			return new PveMine {
				Id = reader.Read7BitEncodedInt(),
				Resources = reader.ReadResources()
			};
		}
	}
}
