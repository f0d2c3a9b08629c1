namespace Unity.Social
{
	/// <summary>
	/// A purchase offered through the social network's payment window.
	/// </summary>
	public class SocialBuyLot
	{
		/// <summary> The shop good's id. </summary>
		public string Name;
		/// <summary> The price in the network's currency. </summary>
		public int Cost;
		/// <summary> The amount bought. </summary>
		public int Id;
	}
}
