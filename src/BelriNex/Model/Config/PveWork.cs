/*
 * Map cell content for a work task: id, name, duration, reward, recharge time, gating condition
 * and an artifact id. PveMapConfig indexes these by Id when its cells are assigned. PveWorkIo
 * writes format 3.
 */
using System;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveWork : ICellContent {
		public int Id;
		public string Name;
		public TimeSpan Time;
		public Resources Reward;
		public TimeSpan Recharge;
		public IQuestCondition Condition;
		public int Artifact;

		public PveWork() {}

		public void Accept(BelriNex.Model.Config.ICellContentVisitor visitor) {
			visitor.Visit(this);
		}
	}
	public static class PveWorkIo {
		public static void WritePveWork(this ByteWriter writer, PveWork value) {
			writer.Write7BitEncodedInt(3);
			writer.Write7BitEncodedInt(value.Id);
			writer.WriteString(value.Name);
			writer.WriteTimeSpan(value.Time);
			writer.WriteResources(value.Reward);
			writer.WriteTimeSpan(value.Recharge);
			writer.WriteIQuestCondition(value.Condition);
			writer.Write7BitEncodedInt(value.Artifact);
		}

		/// <summary>
		/// The name was added in format 3 and the artifact in format 2; older data gets an empty
		/// name and artifact 0, and the remaining fields keep their positions.
		/// </summary>
		public static PveWork ReadPveWork(this ByteReader reader) {
			var sign = reader.Read7BitEncodedInt();
			var value = new PveWork {
				Id = reader.Read7BitEncodedInt(),
				Name = sign >= 3 ? reader.ReadString() : string.Empty,
				Time = reader.ReadTimeSpan(),
				Reward = reader.ReadResources(),
				Recharge = reader.ReadTimeSpan(),
				Condition = reader.ReadIQuestCondition(),
				Artifact = sign >= 2 ? reader.Read7BitEncodedInt() : 0,
			};
			return value;
		}
	}
}
