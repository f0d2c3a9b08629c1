/*
 * Holds the city's resource stock. Add, Take, Give and the per-resource Set all route through
 * DoAdd, which caps increases at storage capacity and raises Changed with the delta actually
 * applied. CanPay and CheckConstruction compare stock against a single-resource cost.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public class CityResources : CityItem {
		public CityResources(City city) : base(city) {
		}

		public event Action<ResourceId, int, ResourceChangeReason> Changed;

		public Resources Value { get { return _resources; } }

		private Resources _resources;

		/// <summary>
		/// Replaces the stock directly, with no capping, no event and no modified flag.
		/// </summary>
		internal void Set(Resources value) {
			_resources = value;
		}

		/// <summary>
		/// A negative cost throws, so Take can never add resources.
		/// </summary>
		public void Take(Cost cost, ResourceChangeReason reason) {
			if (cost.Value < 0) {
				throw new ArgumentOutOfRangeException(string.Format("Trying to take negative count: {0}", cost.Value));
			}
			Add(cost.Resource, -cost.Value, reason);
		}

		public void Give(Cost cost, ResourceChangeReason reason) {
			Add(cost.Resource, cost.Value, reason);
		}

		public bool CanPay(Cost cost) {
			return _resources[cost.Resource] >= cost.Value;
		}

		/// <summary>
		/// A zero delta does nothing, not even marking the block modified.
		/// </summary>
		public void Add(ResourceId resource, int delta, ResourceChangeReason reason) {
			if (delta != 0) {
				DoAdd(resource, delta, reason);
				SetModified(UserBlock.Resources);
			}
		}

		/// <summary>
		/// Works through a delta, so capping and Changed still apply. A target above capacity is
		/// stored as capacity unless the stock is already higher.
		/// </summary>
		public void Set(ResourceId resource, int value, ResourceChangeReason reason) {
			Add(resource, value - _resources[resource], reason);
		}

		/// <summary>
		/// Changed fires once for each resource whose real delta is nonzero. The block is marked
		/// modified even when nothing changed.
		/// </summary>
		public void Add(Resources resources, ResourceChangeReason reason) {
			foreach (ResourceId resource in Types.Resources.All) {
				DoAdd(resource, resources[resource], reason);
			}
			SetModified(UserBlock.Resources);
		}

		public override void CreateDefault1() {
			_resources = Config.Building.InitialResources;
		}

		/// <summary>
		/// Only a positive cost is tested, and only against the one resource it uses.
		/// </summary>
		public override ChangeCityReply CheckConstruction(BuildingDescription description, int level) {
			Cost cost = Buildings.Cost(description, level, false);
			if (cost.Value > 0) {
				int left = _resources[cost.Resource];
				if (cost.Value > left) {
					return ChangeCityReply.NoResources;
				}
			}
			return ChangeCityReply.Success;
		}

		private void DoAdd(ResourceId resource, int delta, ResourceChangeReason reason) {
			int old = _resources[resource];
			// Results are capped at storage capacity (or at the current stock if already above it),
			// and Changed reports the delta actually
			// applied, e.g. stock 950, capacity 1000, +100 stores 1000 and reports +50.
			_resources[resource] = Math.Min(old + delta, Math.Max(old, Buildings.ResourceCapacity(resource)));
			int realDelta = _resources[resource] - old;
			if (realDelta != 0 && Changed != null) {
				Changed(resource, realDelta, reason);
			}
		}
	}
}
