/*
 * Obstacle configuration: a config item under ConfigItemId.Obstacle that holds ObstacleDescription
 * entries, obstacle groups and the initially placed obstacles. Each description gives the cost and
 * time to collect the obstacle, its footprint, its group and weight, its reward resource and a
 * reward table. A group pairs a generation config with an initial count.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model;
using System;
using System.Linq;
using System.Text;

namespace BelriNex.Model.Config {
	public class ObstacleConfig : ConfigItemBase<ObstacleDescription> {
		const uint Sign = 0xDEB4000A;

		public ObstacleGroupConfig[] Groups;
		public InitialObstacle[] InitialObstacles;

		public ObstacleConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) : base(logFactory, ConfigItemId.Obstacle, Sign, new ConfigSerialization<ObstacleConfig>(ioProvider)) {}
	}

	public class ObstacleDescription : Description, ICityObjectDescription {
		public Model.Types.Cost CollectCost;
		public TimeSpan CollectTime;
		public Model.Types.ResourceId RewardResource;
		public int Group;
		public int Weight;
		public ObstacleReward[] Rewards;

		public ObstacleDescription() {}

		public FInt Width { get; set; }
		public FInt Height { get; set; }
		public int DescriptionId { get { return Id; } }
		/// <summary>
		/// A zero raw Width counts as having no fixed position; any nonzero width makes the
		/// obstacle fixed.
		/// </summary>
		public bool FixedPosition { get { return Width.RawValue != 0; } }

		/// <summary>
		/// Swaps the sides whenever the rotation flags include R90, so a 2x3 obstacle reports 3x2;
		/// a rotation without that bit keeps Width by Height.
		/// </summary>
		public FSize Size(Rotation rotation) {
			if ((rotation & Rotation.R90) == 0) {
				return new FSize(Width, Height);
			} else {
				return new FSize(Height, Width);
			}
		}

		protected override void AppendFields(StringBuilder sb) {
			base.AppendFields(sb);
			sb.Append(",collect=").Append(CollectCost).Append(",").Append(CollectTime)
				.Append("),size=").Append(Width).Append("x").Append(Height)
				.Append(",group=").Append(Group)
				.Append(",weight=").Append(Weight)
				.Append("),reward=").Append(RewardResource)
				.Append(",").Append(Output.Enumerable(Rewards));
		}
	}

	public struct ObstacleGroupConfig {
		public GenerationConfig Generation;
		public int Initial;

		public override string ToString() {
			return string.Format("{{Generation: {0}, Initial: {1}}}", Generation, Initial);
		}
	}

	/// <summary>
	/// One reward entry: a count, its probability and an HqLevel value, printed as-is by ToString.
	/// </summary>
	public struct ObstacleReward {
		public int Count;
		public int Probability;
		public int HqLevel;

		public override string ToString() {
			return string.Format("{{Count: {0}, Probability: {1}, HqLevel: {2}}}", Count, Probability, HqLevel);
		}

	}

}
