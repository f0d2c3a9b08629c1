namespace BelriNex.Model.Battle
{
	/// <summary>
	/// Members take implicit values from zero, so inserting one shifts every later value.
	/// </summary>
	public enum BattleObjectType
	{
		Bullet,
		Explosion,
		AttackerUnit,
		BldWall,
		BldTower,
		BldResource,
		BldGeneric,
		BldTrap,
		Spell,
		Obstacle,
		DefenderUnit,
		SelectionSpell,
		AttackerSelection,
		// Names other code versions use for the members above.
		AttackUnit = AttackerUnit,
		DefenseUnit = DefenderUnit,
		BldSpell = BldGeneric,
		BldProducer = BldTower,
	}
}
