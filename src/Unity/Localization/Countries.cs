namespace Unity.Localization
{
	/// <summary>
	/// Country names by the number a player or a clan stores; the text comes from the language
	/// table under Country.&lt;number&gt;.
	/// </summary>
	public static class Countries
	{
		public static string Name(int country)
		{
			return ("Country." + country).Lang();
		}
	}
}
