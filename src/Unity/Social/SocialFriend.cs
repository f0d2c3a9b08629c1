namespace Unity.Social
{
	/// <summary>
	/// A friend of the player on a social network, as the network describes him.
	/// </summary>
	public class SocialFriend
	{
		public readonly SocnetPlatform SocialType;
		public readonly string SocialId;
		public readonly string Name;
		public readonly string LastName;
		public readonly string PhotoFullUrl;

		public SocialFriend(SocnetPlatform socialType, string socialId, string name, string lastName, string photoFullUrl)
		{
			SocialType = socialType;
			SocialId = socialId;
			Name = name;
			LastName = lastName;
			PhotoFullUrl = photoFullUrl;
		}
	}
}
