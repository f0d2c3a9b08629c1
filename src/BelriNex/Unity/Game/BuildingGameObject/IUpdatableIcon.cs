namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IUpdatableIcon
	{
		/// <summary>
		/// Single refresh entry point for icons.
		/// </summary>
		void UpdateNow();
	}
}
