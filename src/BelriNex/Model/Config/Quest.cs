/*
 * Quest description: start and complete conditions, a start action, map points, dialogues, reward
 * data and descendant quest ids. AppendFields adds a subset of these to the base text. Static
 * helpers classify quest ids by numeric range.
 */
using System;
using System.Linq;
using System.Text;

using Common.Geometry;
using BelriNex.Model.Types;

using Common.Nexus;

namespace BelriNex.Model.Config {
	public class Quest : Description {
		public IQuestCondition StartCondition;

		/// <summary>
		/// PutTreasureAction places one treasure at each of these points.
		/// </summary>
		public Vector[] Points;
        public IQuestCondition StartAction;
		public IQuestCondition CompleteCondition;
		public string Icon;
		public Dialog StartDialogue;
		public Dialog EndDialogue;
		public Resources Reward;
		public RewardType RewardType;
		public Dialog ExtraDialog;
		public string ExtraData;
		public int[] Descendants;

		public Quest() {}

		protected override void AppendFields(StringBuilder sb) {
			base.AppendFields(sb);
			sb.Append(", Start: ").Append(StartCondition)
				.Append(", Points: ").Append(Output.Enumerable(Points))
                .Append(", Complete: ").Append(CompleteCondition)
				.Append(", Action: ").Append(StartAction)
				.Append(", Icon: ").Append(Icon)
				.Append(", StartDialogue: ").Append(StartDialogue)
				.Append(", EndDialogue: ").Append(EndDialogue)
				.Append(", Reward: ").Append(Reward)
				.Append(", RewardType: ").Append(RewardType);
		}

		/// <summary>
		/// Ranges are half-open: 100000 through 199999 are tutorial ids, and 200000 falls into
		/// IsBaseHelper's range instead.
		/// </summary>
		public static bool IsTutorial(int q) {
			return q >= 100000 && q < 200000;
		}

		public static bool IsBaseHelper(int q) {
			return q >= 200000 && q < 300000;
		}
	}
	
}
