namespace Common.Localization {
	/// <summary>
	/// Passed to ITranslatable; nothing in the project translates through it.
	/// </summary>
	public class Translator {
	}
}
