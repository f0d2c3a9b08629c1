namespace Unity.Social
{
	/// <summary>
	/// The social network the game runs in.
	/// </summary>
	public enum SocnetPlatform
	{
		Undefined,
		Vkontakte,
		Facebook,
		Odnoklassniki,
		MailRu
	}
}
