/*
 * Kinds of fixed rows in the clan members list.
 */
namespace BelriNex.Unity.Game.Ui.Scroll
{
	public enum ClanScrollItemType
	{
		/// <summary>
		/// Placeholder used when padding Items during an in-place update.
		/// </summary>
		None,
		Title,
		Buttons
	}
}
