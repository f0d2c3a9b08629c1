/*
 * Fill stages of a building, read through IBuilding.Fill; Empty is zero.
 */
namespace BelriNex.Model.User
{
	public enum BuildingFill
	{
		Empty,
		Few,
		Many,
		Full,
		Filled,
	}
}
