/*
 * Keeps one AchievementState per AchievementId and updates it from city, user and battle events
 * through add, keep-maximum and set-level modifiers. Reaching a level marks the achievement block
 * modified and raises Complete once per level gained. Collect later pays gems and experience for
 * each reached level, one level per call.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public class Achievements
	{
		private readonly User _user;
		public readonly AchievementState[] States = new AchievementState[EnumUtils.MapSize<AchievementId>()];

		public Achievements(User user)
		{
			_user = user;
			user.City.Buildings.Changed += BuildingChanged;
			user.City.Obstacles.Removed += ObstacleRemoved;
			user.InfoUpdated += InfoUpdated;
			user.City.AttackComplete += AttackComplete;
			user.City.DefenceComplete += DefenceComplete;
		}

		public event Action<AchievementId, int> Complete;

		public AchievementState this[AchievementId index]
		{
			get { return States[(int)index]; }
		}

		public void Reset()
		{
			for (var i = 0; i != States.Length; ++i)
			{
				States[i] = new AchievementState();
			}
			Modified();
		}

		public void Reset(AchievementId achievement)
		{
			States[(int)achievement] = new AchievementState();
			Modified();
		}

		public void Add(AchievementId achievement, long value)
		{
			Modify(achievement, value, AchievementAdder.Instance);
		}

		public void Set(AchievementId achievement, long value)
		{
			Modify(achievement, value, AchievementSetter.Instance);
		}

		public void SetLevel(AchievementId achievement, int value)
		{
			Modify(achievement, value, AchievementLevelSetter.Instance);
		}

		public ChangeCityReply ClientSetLevel(AchievementId achievement, int value)
		{
			return ChangeCityReply.NotAvailable;
		}

		/// <summary>
		/// Pays the reward of the next uncollected level. With Collected 0 and Level 2, the first
		/// call pays levels[1], the second pays levels[2], and later calls return NotAvailable. The
		/// state is a struct copy, so it has to be stored back; doIt false only checks.
		/// </summary>
		public ChangeCityReply Collect(AchievementId achievement, bool doIt)
		{
			var state = States[(int)achievement];
			if (state.Collected < state.Level)
			{
				if (doIt)
				{
					var level = ++state.Collected;
					var levels = ConfigLevels(achievement);
					_user.City.Resources.Add(ResourceId.Gems, levels[level].Gems, ResourceChangeReason.Achievement);
					_user.AddExperience(levels[level].Exp);
					States[(int)achievement] = state;
					Modified();
				}
				return ChangeCityReply.Success;
			}
			return ChangeCityReply.NotAvailable;
		}

		private void Achieved(AchievementId achievement, int level)
		{
			Modified();
			if (Complete != null)
				Complete(achievement, level);
		}

		private void Modified()
		{
			_user.SetModified(UserBlock.Achievement);
		}

		/// <summary>
		/// Works on a copy of the state and climbs while the next configured level exists and is
		/// achieved. It stores the copy only when Level or Value changed. Then it raises Achieved
		/// for each new level in ascending order, so handlers see the stored state.
		/// </summary>
		private void Modify(AchievementId achievement, long value, IAchievementModifier modifier)
		{
			var levels = ConfigLevels(achievement);
			var state = States[(int)achievement];
			if (modifier.Apply(ref state, value))
			{
				var level0 = state.Level;
				while ((state.Level + 1) < levels.Length && modifier.Achieved(state, levels[state.Level + 1], value))
					++state.Level;
				if (States[(int)achievement] != state)
				{
					States[(int)achievement] = state;
					Modified();
				}
				while (level0 != state.Level)
					Achieved(achievement, ++level0);
			}
		}

		private AchievementLevel[] ConfigLevels(AchievementId achievement)
		{
			return _user.Config.Achievement.Achievements[(int)achievement];
		}

		private void ObstacleRemoved(Obstacle obstacle, DateTime @when, Cost reward)
		{
			Add(AchievementId.Obstacles, 1);
		}

		private void BuildingChanged(Building building, BuildingChangeReason reason)
		{
			if (reason == BuildingChangeReason.Constructed)
			{
				var units = _user.Config.Building;
				// Set keeps the maximum, so these record the highest building level constructed.
				if (building.DescriptionId == units[SpecialBuilding.GoldStorage].Id)
					Set(AchievementId.GoldStorage, building.Level);
				else if (building.DescriptionId == units[SpecialBuilding.Hq].Id)
					Set(AchievementId.Hq, building.Level);
				else if (building.DescriptionId == units[SpecialBuilding.Factory].Id)
				{
					// Each level of the Units achievement names a unit id in its Value. Levels are
					// granted in order while the factory level reaches that unit's ProducerLevel,
					// stopping at the first unit not yet producible.
					var levels = ConfigLevels(AchievementId.Units);
					for (var i = this[AchievementId.Units].Level + 1; i < levels.Length; ++i)
					{
						var id = levels[i].Value;
						var description = _user.Config.Unit[id];
						if (description.ProducerLevel <= building.Level)
							SetLevel(AchievementId.Units, i);
						else
							break;
					}
				}
			}
		}

		private void InfoUpdated()
		{
			Set(AchievementId.Rating, _user.Rating);
		}

		private void AttackComplete(BattleSummary summary, BattleDamage damage, bool pve)
		{
			if (!pve)
			{
				Add(AchievementId.StealGold, (int)summary.Resources.Gold);
				Add(AchievementId.StealSteam, (int)summary.Resources.Steam);
				if (summary.AttackerWon)
					Add(AchievementId.WinAttack, 1);

				var units = _user.Config.Building;
				for (var i = 0; i != damage.BuildingId.Length; ++i)
				{
					// Only buildings with a damage value of exactly 100 count toward the destroy
					// achievements, matched by special building id.
					if (damage.BuildingDamage[i] == 100)
					{
						var id = damage.BuildingId[i];
						if (id == units[SpecialBuilding.Builder].Id)
							Add(AchievementId.DestroyBuilder, 1);
						else if (id == units[SpecialBuilding.Hq].Id)
							Add(AchievementId.DestroyHq, 1);
						else if (id == units[SpecialBuilding.Wall].Id)
							Add(AchievementId.DestroyWall, 1);
						else if (id == units[SpecialBuilding.TurretMortar].Id)
							Add(AchievementId.DestroyMortar, 1);
					}
				}
			}
		}

		private void DefenceComplete(BattleSummary summary)
		{
			// DefenderWon is the complement of AttackerWon, so any battle with zero stars counts
			// here.
			if (summary.DefenderWon)
				Add(AchievementId.WinDefence, 1);
		}
	}
}
