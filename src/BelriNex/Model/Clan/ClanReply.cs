/*
 * Result codes for clan requests: Success is zero, and every other value is a separate reason for
 * refusal or failure.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanReply
	{
		Success = 0,
		ServerFailure,
		NoSuchMember,
		AlreadyMember,
		InOtherClan,
		InvitationRequired,
		Denied,
		NoSuchRequest,
		NoSpace,
		WrongTime,
		TooEarly,
		NoUnits,
		AlreadyInvited,
		LowRating,
		NoResources,
		BadName,
		BadDescription,
		BadIcon,
		TooLong,
		EmptyClan,
		TooShort,
		RequestAlreadySent,
	}
}
