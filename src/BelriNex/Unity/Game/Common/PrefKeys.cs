/*
 * Enum of preference keys numbered by position, so inserting a member shifts every later value.
 */
namespace BelriNex.Unity.Game.Common
{
	public enum PrefKeys
	{
		OfferLastId,
		OfferLastStart,
		LastHqCheck,
		LastHqTime,
		ArmyPickerVisit,
		DontShowLooseShield,
		PvpStartPressed,
		ZorgsAttacked,
		PveHomeTip,
		IntroChoice,
		ResetCameraClicked,
		TipClicksCount,
		ConstructionRegistry,
	}
}
