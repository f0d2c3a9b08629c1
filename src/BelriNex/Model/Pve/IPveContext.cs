/*
 * The full PvE context: it extends IPveContextBase with config, current time, ship, seed and HQ
 * level. It raises events when research, weapons, buildings, the name or statistics change. It
 * also offers resource, unit and payment operations, and calls that flag the map, campaigns or
 * quests as modified.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
	public interface IPveContext: IPveContextBase
	{
		event Action<WeaponType, int, int> Researched;
		event Action WeaponsChanged;
		event Action BuildingConstructed;
		event Action NameChanged;
		event Action StatisticsChanged;

		Config.Config Config { get; }
		DateTime Now { get; }
		ShipLevel Ship { get; }
		int Seed { get; }
		int HqLevel { get; }

		void SetMapModified();
		void SetCampaignsModified();
		void SetQuestsModified();

		bool AddResource(ref Resources resources, bool doIt);
		bool TakeUnits(Weapon[] units, Weapon[] clanUnits, bool doIt);

		void Revealed();
		bool HasRevealed();
		AttackResult CheckAttack(bool shipArmy);
		int LearnedLevel(WeaponType type, int descriptionId);

		bool CanPay(Cost cost);
		void Pay(Cost cost);

		void ResetTutorialGraves();
	}
}
