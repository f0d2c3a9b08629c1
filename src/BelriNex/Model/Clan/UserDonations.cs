/*
 * Pairs a user id with that user's donation count.
 */
using Common.Nexus;

namespace BelriNex.Model.Clan
{
	public struct UserDonations
	{
		public ObjectId User;
		public int Donations;

		public UserDonations(ObjectId user, int donations)
		{
			User = user;
			Donations = donations;
		}
	}
}
