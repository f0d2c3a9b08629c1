namespace Common.Config {
	/// <summary>
	/// An entry listed by IConfigSource; nothing in the project lists any.
	/// </summary>
	public class ConfigSourceItem {
	}
}
