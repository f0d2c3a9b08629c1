namespace BelriNex.Model.Types
{
	public enum WeaponType
	{
		/// <summary>
		/// Starts at one, so zero is not a weapon type.
		/// </summary>
		Unit = 1,
		Spell,
		// Do not modify, these values stored in db
	}
}
