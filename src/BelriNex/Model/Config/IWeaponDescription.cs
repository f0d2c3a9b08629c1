/*
 * A description shape shared by weapons of either WeaponType, covering production requirements,
 * with per-level data fetched through WeaponLevel.
 */
using System;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public interface IWeaponDescription
	{
		WeaponType Type { get; }
		int Id { get; }
		TimeSpan ProduceTime { get; }
		int Producer { get; }
		int ProducerLevel { get; }
		string Name { get; }
		int MaxLevel { get; }
		int Weight { get; }

		IWeaponLevel WeaponLevel(int level);
	}
}
