/*
 * Map cell content that names a PvE campaign, with byte serialization: the writer emits format
 * number 1 and then the name, and the reader skips that number and reads the name back.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config {
	public class PveCampaign : ICellContent {
		public string	Name;

		public PveCampaign(string name) {
			Name = name;
		}

		public void Accept(ICellContentVisitor visitor) {
			visitor.Visit(this);
		}
	}

	public static class PveCampaignIo {
		public static void WritePveCampaign(this ByteWriter writer, PveCampaign value) {
			writer.Write7BitEncodedInt(1);
			writer.WriteString(value.Name);
		}

		public static PveCampaign ReadPveCampaign(this ByteReader reader) {
			reader.Read7BitEncodedInt();
			return new PveCampaign(reader.ReadString());
		}
	}
}
