namespace Unity.Localization
{
	public static class LangUtils
	{
		/// <summary>
		/// The text of key formatted with args; the key followed by args when it has no text.
		/// </summary>
		public static string Lang(this string key, params object[] args)
		{
			var lang = global::Unity.Localization.Lang.Instance;
			return lang.ContainsKey(key) ? global::Unity.Localization.Lang.Format(lang[key], args) : global::Unity.Localization.Lang.KeyWithArgs(key, args);
		}

		public static string Lang<T>(this string key, T arg)
		{
			return Lang(key, new object[] { arg });
		}
	}
}
