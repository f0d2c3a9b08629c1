/*
 * Weighted reward table; assigning Rewards recomputes TotalWeight, and Empty is a shared table
 * with no entries.
 */
using System;
using System.Linq;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveRewards {
		public readonly static PveRewards Empty = new PveRewards();

		PveReward[]	_rewards;
		
		public PveRewards() {}

		public int TotalWeight { get; private set; }

		public PveReward[] Rewards {
			get { return _rewards; }
			set {
				_rewards = value;
				UpdateRewards();
			}
		}

		public override string ToString() {
			return string.Format("{0}", Output.Enumerable(Rewards));
		}

		void UpdateRewards() {
			TotalWeight = _rewards != null ? _rewards.Sum(reward => reward.Weight) : 0;
		}

		/// <summary>
		/// Draws from [0, TotalWeight) and subtracts weights until the value drops below zero.
		/// Example: weights 1 and 3 with a roll of 2 go 2-1 = 1, then 1-3 = -2, so the second
		/// reward wins. With no table, the default Resources are returned.
		/// </summary>
		public Resources Generate(System.Random random) {
			if (_rewards != null) {
				int value = random.Next(TotalWeight);
				for (int i = 0; i != _rewards.Length; ++i) {
					value -= _rewards[i].Weight;
					if (value < 0) {
						return Resources.FromCost(_rewards[i].Reward);
					}
				}
			}
			return default(Resources);
		}
	}
}
