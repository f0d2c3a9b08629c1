/*
 * Roles a building can have; None, at zero, marks a building with no special role.
 */
namespace BelriNex.Model.Config
{
	public enum SpecialBuilding
	{
		None,
		Hq,
		Builder,
		Camp,
		Factory,
		SpellFactory,
		GoldStorage,
		SteamStorage,
		Wall,
		TurretCannon,
		TurretMortar,
		TurretSungun,
		TurretSniper,
		TurretAir,
		ClanBunker,
		Ship,
		Trap,
		GoldMine,
		SteamMine,
	}
}
