/*
 * Map cell content for a treasure, holding an id, resources and the quest that placed it, with
 * byte serialization in format 3.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveTreasure : ICellContent {
		public int Id;
		public Resources Resources;
		public int Quest;

		public PveTreasure() {
		}

		public override string ToString() {
			return string.Format("{{Id: {0}, Resources: {1}}}", Id, Resources);
		}

		public void Accept(ICellContentVisitor visitor) {
			visitor.Visit(this);
		}
	}

	public static class PveTreasureIo {
		public static void WritePveTreasure(this ByteWriter writer, PveTreasure value) {
			writer.Write7BitEncodedInt(3);
			writer.Write7BitEncodedInt(value.Id);
			writer.WriteResources(value.Resources);
			writer.Write7BitEncodedInt(value.Quest);
		}

		/// <summary>
		/// Reading stays compatible with older formats: format 1 has an extra array of int pairs
		/// that is read and discarded, and formats below 3 lack the quest id, so Quest becomes 0.
		/// The order must match the writer exactly, because the fields carry no tags.
		/// </summary>
		public static PveTreasure ReadPveTreasure(this ByteReader reader) {
			var sign = reader.Read7BitEncodedInt();
			var treasure = new PveTreasure {
				Id = reader.Read7BitEncodedInt(),
				Resources = reader.ReadResources(),
			};
			if (sign == 1) {
				reader.ReadArray(ByteReaderUtils.ReadIntInt);
			}
			treasure.Quest = sign >= 3 ? reader.Read7BitEncodedInt() : 0;
			return treasure;
		}
	}

}
