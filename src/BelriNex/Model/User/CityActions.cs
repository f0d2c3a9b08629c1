/*
 * Player actions on a city that validate first and change state only when doIt is true, so calling
 * with doIt false gives a dry-run answer. Each returns a ChangeCityReply, or an AttackResult for
 * attacks. Gem purchases of resources and shields check price, limits and balance before touching
 * CityResources, which then caps and reports the change. Shield cooldowns are kept per shield
 * length in the user's LastShieldPurchase list, shared by LastShieldPurchaseIndex,
 * ShieldPurchaseRecovered and BuyShield.
 */
using System;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
    public static class CityActions {
        /// <summary>
        /// Obstacles with this description id are graves: they are collected all at once by
        /// CollectGraves and refused by RemoveObstacle.
        /// </summary>
        private const int GraveId = 1;

        /// <summary>
        /// Failures are OR-ed together so one reply can report several problems. The name must be 3
        /// to 12 characters long. With RenameCounter at 0 any valid name passes, at 1 the HQ must
        /// be level 5 or higher, and at 2 or more renaming is refused.
        /// </summary>
        public static ChangeCityReply Rename(this User user, string name, bool doIt) {
			ChangeCityReply reply = ChangeCityReply.Success;
			if (name.Length < 3 || name.Length > 12) {
				reply |= ChangeCityReply.InvalidCount;
            }
            if (user.RenameCounter >= 2) {
                reply |= ChangeCityReply.AlreadyNamed;
            } else if (user.RenameCounter >= 1 && user.City.Buildings.HqLevel() < 5) {
                reply |= ChangeCityReply.LowHq;
            }
			if (reply != ChangeCityReply.Success) {
				return reply;
			}
			if (doIt) {
				user.ChangeName(name);
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// No checks are made, so this always returns Success.
		/// </summary>
		public static ChangeCityReply ChangeCountry(this User user, int country, bool doIt) {
			if (doIt) {
				user.ChangeCountry(country);
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// Checks run in order: configured price, free storage, then gems. Free storage is capacity
		/// minus stock, floored at 0. For example, capacity 1000 and stock 800 allow counts 1 to
		/// 200, and a full store allows none.
		/// </summary>
		public static ChangeCityReply BuyResource(this User user, int count, ResourceId resource, bool doIt) {
			City city = user.City;
			int price = city.Config.Shop.ResourcePrice(count, resource);
			if (price <= 0) {
				return ChangeCityReply.InvalidResource;
			}
            int left = Math.Max(
                0,
                city.Buildings.ResourceCapacity(resource) - city.Resources.Value[resource]);
			if (count <= 0 || count > left) {
				return ChangeCityReply.InvalidCount;
			}
			if (city.Resources.Value.Gems < price) {
				return ChangeCityReply.NoResources;
			}

			if (doIt) {
				city.Resources.Add(ResourceId.Gems, -price, ResourceChangeReason.BuyResource);
				city.Resources.Add(resource, count, ResourceChangeReason.BuyResource);
				user.SetModified(UserBlock.Resources);
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// True when no earlier purchase of this length exists, or when its cooldown has passed.
		/// </summary>
		public static bool ShieldPurchaseRecovered(this User user, TimeSpan length) {
			bool recovered;
			user.LastShieldPurchaseIndex(length, out recovered);
			return recovered;
		}

		public static ChangeCityReply BuyShield(this User user, TimeSpan length, bool doIt) {
			City city = user.City;
			// A length missing from the shop config yields price -1, which is reported as
			// InvalidResource.
			ShieldInfo shield = city.Config.Shop.Shield.FindOrValue(length, new ShieldInfo{Price = -1});
			if (shield.Price <= 0) {
				return ChangeCityReply.InvalidResource;
			}

			bool recovered;
			int index = user.LastShieldPurchaseIndex(length, out recovered);
			if (!recovered) {
				return ChangeCityReply.Cooldown;
			}

			// A shield bought while another is active extends it. For example, with 2h of shield
			// left, buying 8h ends the shield 10h from now.
			DateTime start = city.Now > user.Shield ? city.Now : user.Shield;
			DateTime end = start + length;
			if (city.Resources.Value.Gems < shield.Price) {
				return ChangeCityReply.NoResources;
			}

			if (doIt) {
				// There is one entry per length: the entry found earlier is overwritten, and a
				// length not seen before is appended.
				if (user.LastShieldPurchase == null) {
					user.LastShieldPurchase = new System.Collections.Generic.List<
						System.Collections.Generic.KeyValuePair<TimeSpan, DateTime>>();
				}
				var pair = new System.Collections.Generic.KeyValuePair<TimeSpan, DateTime>(length, city.Now);
				if (index != -1) {
					user.LastShieldPurchase[index] = pair;
				} else {
					user.LastShieldPurchase.Add(pair);
				}
				city.Resources.Add(ResourceId.Gems, -shield.Price, ResourceChangeReason.BuyShield);
				user.Shield = end;
				user.SetModified(UserBlock.Info);
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// The clan flag picks the pool to check. Produced units are matched by type and id, clan
		/// units also by level. The count must be positive and no larger than what is held.
		/// </summary>
		public static ChangeCityReply DestroyWeapon(this User user, Weapon weapon, bool clan, bool doIt) {
			Weapons weapons = user.City.Weapons;
			if (weapon.Count <= 0) {
				return ChangeCityReply.InvalidCount;
			}
			if (!clan) {
				if (weapon.Count > weapons.CountProduced(weapon.Type, weapon.DescriptionId)) {
					return ChangeCityReply.InvalidCount;
				}
			} else {
				if (weapon.Count > weapons.CountClanUnits(weapon.Type, weapon.DescriptionId, weapon.Level)) {
					return ChangeCityReply.InvalidCount;
				}
			}
			if (doIt) {
				if (!clan) {
					weapons.Change(weapon.Type, weapon.DescriptionId, -weapon.Count, null, false);
				} else {
					weapons.ChangeClanUnit(weapon.Type, weapon.DescriptionId, weapon.Level, -weapon.Count);
				}
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// Returns the index of the entry with this exact length, or -1. recovered is true only
		/// when that purchase time plus the configured cooldown is strictly before now, and it is
		/// also true when no entry exists.
		/// </summary>
		public static int LastShieldPurchaseIndex(
			this User user, TimeSpan length, out bool recovered
		) {
			if (user.LastShieldPurchase != null) {
				for (int i = 0; i != user.LastShieldPurchase.Count; i++) {
					if (user.LastShieldPurchase[i].Key == length) {
						ShieldInfo info = user.City.Config.Shop.Shield[length];
						recovered = user.LastShieldPurchase[i].Value + info.Cooldown < user.City.Now;
						return i;
					}
				}
			}
			recovered = true;
			return -1;
		}

		/// <summary>
		/// Units are required unless shipArmy is set. The cost scales with HQ level, and free skips
		/// both the check and the payment, yet still marks resources modified.
		/// </summary>
		public static AttackResult PrepareAttack(this User user, bool free, bool shipArmy, bool doIt) {
			if (!shipArmy && !user.City.Weapons.HasUnitsWithClan) {
				return AttackResult.NoUnits;
			}
			Cost cost = user.City.Config.Raid.AttackCost(user.City.Buildings.HqLevel());
			if (!free && !user.City.Resources.CanPay(cost)) {
				return AttackResult.NoResources;
			}

			if (doIt) {
				if (!free) {
					user.City.Resources.Take(cost, ResourceChangeReason.Attack);
				}
				user.SetModified(UserBlock.Resources);
			}
			return AttackResult.Success;
		}

		/// <summary>
		/// count is in/out: a negative value accepts whatever is present, any other value must
		/// match exactly. It is overwritten with the real number even on mismatch. The reward is
		/// graves times the first reward count, e.g. 3 graves at 50 each give 150, then capped by
		/// storage.
		/// </summary>
		public static ChangeCityReply CollectGraves(this User user, ref int count, bool doIt) {
			int actualCount = user.City.Obstacles.Count(o => o.DescriptionId == GraveId);
			if (actualCount == 0) {
				return ChangeCityReply.NothingToCollect;
			}

			bool ok = count < 0 || (count == actualCount);
			count = actualCount;
			if (!ok) {
				return ChangeCityReply.InvalidCount;
			}

			if (doIt) {
				user.City.Obstacles.RemoveGraves();

				ObstacleDescription grave = user.Config.Obstacle[GraveId];
				user.City.Resources.Add(grave.RewardResource, actualCount * grave.Rewards[0].Count, ResourceChangeReason.CollectGraves);
				user.SetModified(UserBlock.Resources);
			}
			return ChangeCityReply.Success;
		}

		/// <summary>
		/// Only a bad index returns early, since there is no obstacle to inspect. Every other
		/// problem is OR-ed in: no free worker, a grave, unaffordable cost, or what CanBeTouched
		/// reports. State changes only when the full reply is Success.
		/// </summary>
		public static ChangeCityReply RemoveObstacle(this User user, int index, bool doIt) {
			City city = user.City;
			Obstacles obstacles = city.Obstacles;

			ChangeCityReply reply = ChangeCityReply.Success;

			if (city.Workers.Count >= city.Workers.Total) {
				reply |= ChangeCityReply.Busy;
			}
			
			if (index < 0 || index >= obstacles.Count) {
				return reply | ChangeCityReply.InvalidBuilding;
			}

			Obstacle obstacle = obstacles[index];
			ObstacleDescription description = obstacle.Description;

			if (description.Id == GraveId) {
				reply |= ChangeCityReply.InvalidBuilding;
			}

			if (!city.Resources.CanPay(description.CollectCost)) {
				reply |= ChangeCityReply.NoResources;
			}

			reply |= city.Workers.CanBeTouched(obstacle);

			if (doIt && reply == ChangeCityReply.Success) {
				city.Resources.Take(description.CollectCost, ResourceChangeReason.RemoveObstacle);
				// The obstacle is not removed here. The cost is paid, a worker is queued on it and
				// the obstacles list is told it changed.
				WorkerObstacle worker = new WorkerObstacle(obstacle, null);
				city.Workers.Add(worker);
				city.Workers.Obstacles.NotifyChanged(obstacle);
			}
			return reply;
		}
    }
}
