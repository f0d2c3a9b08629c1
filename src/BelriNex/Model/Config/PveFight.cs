/*
 * A PvE fight placed on a map cell: a list of monster ids with counts, plus a quest id. Power,
 * reward and fight time are each totalled by looking every monster up in the PveMonsterConfig and
 * weighting it by its count. PveFightIo writes format 4 and reads older formats by skipping or
 * defaulting fields.
 */
using System;
using System.Collections.Generic;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveFight : ICellContent {
		public int Id;
		/// <summary>
		/// Key is a monster id resolved through PveMonsterConfig; Value is how many of that monster
		/// take part.
		/// </summary>
		public KeyValuePair<int, int>[] Monsters;
		public int Quest;

		public PveFight() {}

		/// <summary>
		/// Reads the first pair, so Monsters must hold at least one entry; ToString depends on this
		/// too.
		/// </summary>
		public int FirstMonsterId {
			get { return Monsters[0].Key; }
		}

		/// <summary>
		/// Example: pairs (7,3) and (9,1), where monster 7 has power 10 and monster 9 has power 25,
		/// give 10*3 + 25*1 = 55.
		/// </summary>
		public int MonsterPower(PveMonsterConfig config) {
			int power = 0;
			foreach (var km in Monsters) {
				power += config[km.Key].Power * km.Value;
			}
			return power;
		}

		public void Accept(BelriNex.Model.Config.ICellContentVisitor visitor) {
			visitor.Visit(this);
		}

		public Resources Reward(PveMonsterConfig config) {
			Resources total;
			total = new Resources();
			for (int i = 0; i != Monsters.Length; ++i) {
				PveMonster m = config[Monsters[i].Key];
				total += m.Reward * Monsters[i].Value;
			}
			return total;
		}

		/// <summary>
		/// Sums in ticks so counts scale exactly; two monsters of 30 s each plus one of 1 min give
		/// 2 min.
		/// </summary>
		public TimeSpan Time(PveMonsterConfig config) {
			long time = 0;
			for (int i = 0; i != Monsters.Length; ++i) {
				PveMonster m = config[Monsters[i].Key];
				time += m.FightTime.Ticks * Monsters[i].Value;
			}
			return TimeSpan.FromTicks(time);
		}

		public override string ToString() {
			return string.Format("{{Id: {0}, FirstMonsterId: {1}}}", Id, FirstMonsterId);
		}

	}

	public static class PveFightIo {
		public static void WritePveFight(this ByteWriter writer, PveFight value) {
			writer.Write7BitEncodedInt(4);
			writer.Write7BitEncodedInt(value.Id);
			writer.WriteArray(value.Monsters, ByteWriterUtils.WriteIntInt);
			writer.Write7BitEncodedInt(value.Quest);
		}

		/// <summary>
		/// Format 2 carries an extra TimeSpan that is read and dropped; formats below 4 have no
		/// quest id, so Quest stays 0.
		/// </summary>
		public static PveFight ReadPveFight(this ByteReader reader) {
			int sign = reader.Read7BitEncodedInt();
			PveFight value = new PveFight {
				Id = reader.Read7BitEncodedInt(),
				Monsters = reader.ReadArray(ByteReaderUtils.ReadIntInt),
			};
			if (sign == 2) {
				ByteReaderUtils.ReadTimeSpan(reader);
			}
			if (sign >= 4) {
				value.Quest = reader.Read7BitEncodedInt();
			}
			return value;
		}
	}
}
