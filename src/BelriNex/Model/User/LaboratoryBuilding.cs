/*
 * Laboratory that runs at most one research at a time, identified by type, id and level plus a
 * start time. A default start time means idle. Start records the job, Complete applies the learned
 * level once the configured research time has passed (or at once when forced) and returns to idle,
 * and SkipTime moves the start earlier. Every state change calls Modified.
 */
using System;
using System.Text;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public class LaboratoryBuilding : Building, ICompletable, ISkipable {
		public LaboratoryBuilding() {
		}

		bool ICompletable.FreeComplete { get { return false; } }

		public DateTime ResearchStart { get; internal set; }
		public WeaponType ResearchType { get; internal set; }
		public int ResearchId { get; internal set; }
		public int ResearchLevel { get; internal set; }

		public bool ImmediateCompleteAvailable { get { return true; } }
		public bool Busy { get { return ResearchStart != default(DateTime); } }
		public BuildingConfig BuildingConfig { get { return Parent.Config.Building; } }

		public DateTime StartTime { get { return ResearchStart; } }
		/// <summary>
		/// The research time is read from config on each access, and TimeLeft goes negative once
		/// the research is overdue.
		/// </summary>
		public DateTime FinishTime { get { return ResearchStart + RequiredDuration; } }
		public TimeSpan TimeLeft { get { return FinishTime - Parent.Now; } }
		public TimeSpan RequiredDuration { get { return Parent.Config.Research.Get(ResearchType, ResearchId, ResearchLevel).ResearchTime; } }

		public override void Accept(IBuildingVisitor visitor) {
			visitor.Visit(this);
		}

		public override int ExtraBlock { get { return 5; } }

		protected override void AppendFields(StringBuilder builder) {
			base.AppendFields(builder);
			builder.Append(",researchStart=").Append(ResearchStart);
			if (Busy) {
				builder.Append(",researchType=").Append(ResearchType);
				builder.Append(",researchId=").Append(ResearchId);
				builder.Append(",researchLevel=").Append(ResearchLevel);
			}
		}

		/// <summary>
		/// Overwrites any research already running, without checking Busy.
		/// </summary>
		public void Start(WeaponType type, int id, int level) {
			ResearchStart = Parent.Now;
			ResearchType = type;
			ResearchId = id;
			ResearchLevel = level;
			Modified();
		}

		public void Complete(bool forced) {
			if (!Busy) {
				return;
			}
			// Forcing uses TimeSpan.MaxValue, so the comparison below always passes.
			TimeSpan real = forced ? TimeSpan.MaxValue : (Parent.Now - ResearchStart);
			if (real >= RequiredDuration) {
				Parent.Research.ChangeLearnedLevel(ResearchType, ResearchId, ResearchLevel, true);
				ResearchStart = default(DateTime);
				Modified();
			}
		}

		public void SkipTime(TimeSpan duration) {
			if (Busy) {
				// Moving the start back shortens the time left, e.g. 10 minutes left minus a
				// 4-minute skip leaves 6. Completion still needs a later Complete call.
				ResearchStart -= duration;
				Modified();
			}
		}

		DateTime ICompletable.Now { get { return Now; } }
	}
}
