/*
 * Abstract base for city subsystems. It keeps the owning City and forwards shortcuts to its
 * config, clock, modified flags and sibling subsystems. It also defines lifecycle hooks that
 * subclasses override: two-stage default creation, construction checks, completion, config updates
 * and time skips. The base hooks do nothing, and CheckConstruction returns Success.
 */
using System;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public abstract class CityItem : ICityItem {
		protected CityItem(City city) {
			City = city;
		}

		protected internal City City { get; private set; }
		public Config.Config Config { get { return City.Config; } }
		public DateTime Now { get { return City.Now; } }
		public IModifiedBlocks Modified { get { return City.Modified; } }
		public Buildings Buildings { get { return City.Buildings; } }
		public Weapons Weapons { get { return City.Weapons; } }
		public CityResources Resources { get { return City.Resources; } }
		public Obstacles Obstacles { get { return City.Obstacles; } }
		public Workers Workers { get { return City.Workers; } }
		public Research Research { get { return City.Research; } }

		/// <summary>
		/// The only hook every subsystem must implement.
		/// </summary>
		public abstract void CreateDefault1();

		public virtual void CreateDefault2() {
		}

		public virtual ChangeCityReply CheckConstruction(BuildingDescription description, int level) {
			return ChangeCityReply.Success;
		}

		public virtual void Complete() {
		}

		public virtual void ConfigUpdated(ConfigItemId id) {
		}

		public virtual void SkipTime(TimeSpan duration) {
		}

		public void SetModified(UserBlock block) {
			City.SetModified(block);
		}

	}
}
