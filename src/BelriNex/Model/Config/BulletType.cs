namespace BelriNex.Model.Config
{
	public enum BulletType
	{
		// Don't modify, it used as network id
		Turret = 0,
		TurretMortar,
		TurretAir,
		TurretSungun,
		TurretSniper,

		/// <summary>
		/// Value 5 is skipped; the explicit anchors keep unit and trap ids fixed.
		/// </summary>
		UnitArcher = 6,
		UnitBazooka,
		UnitHealer,
		UnitAir,
		UnitDragon,
		UnitBomber,

		TrapBomb = 12,
		TrapBigBomb,
		TrapMomentoMore,
		TrapAir,
		TrapAirDirect,
	}
}
