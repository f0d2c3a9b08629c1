namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IBuildingHighlight
	{
		SelectionState State { get; set; }
	}

	/// <summary>
	/// None is zero, so a default state is neither Ok, Bad nor New.
	/// </summary>
	public enum SelectionState
	{
		None,
		/// <summary>
		/// Building can be placed.
		/// </summary>
		Ok,
		/// <summary>
		/// Building can't be placed.
		/// </summary>
		Bad,
		/// <summary>
		/// Building posted for the first time.
		/// </summary>
		New
	}
}
