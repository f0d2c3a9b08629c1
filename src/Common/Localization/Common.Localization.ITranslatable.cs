/*
 * Implementers produce their text for a language through a Translator.
 */
namespace Common.Localization {
	public interface ITranslatable {
		string Translate(Translator translator, string lang);
	}
}
