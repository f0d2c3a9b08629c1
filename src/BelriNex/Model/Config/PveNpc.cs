/*
 * Map cell content for an NPC: a name and a quest condition. PveNpcIo writes format number 1, the
 * name and the condition, and the reader skips the number and reads both fields back in the same
 * order.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveNpc : ICellContent {
		public string	Name;
		public IQuestCondition	Condition;

		public PveNpc() {}

		public void Accept(ICellContentVisitor visitor) {
			visitor.Visit(this);
		}
	}

	public static class PveNpcIo {
		public static void WritePveNpc(this ByteWriter writer, PveNpc value) {
			writer.Write7BitEncodedInt(1);
			writer.WriteString(value.Name);
			writer.WriteIQuestCondition(value.Condition);
		}

		public static PveNpc ReadPveNpc(this ByteReader reader) {
			reader.Read7BitEncodedInt();
			return new PveNpc {
				Name = reader.ReadString(),
				Condition = reader.ReadIQuestCondition(),
			};
		}
	}
}
