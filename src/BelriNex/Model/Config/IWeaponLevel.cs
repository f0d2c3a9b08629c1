/*
 * Per-level weapon data; only its Cost is exposed here.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public interface IWeaponLevel
	{
		Cost Cost { get; }
	}
}
