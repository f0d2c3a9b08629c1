namespace Common.Nexus {
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Named texts kept as UTF-8 files "name.json" in one folder, made on the first Save.
	/// </summary>
	public class DataFolder {
		private const string Extension = ".json";
		private readonly string _path;

		public DataFolder(string path) {
			_path = path;
		}

		/// <summary>
		/// The names saved so far, sorted; none when the folder does not exist.
		/// </summary>
		public IEnumerable<string> List() {
			if (!Directory.Exists(_path))
				return new string[0];
			return Directory.GetFiles(_path, "*" + Extension)
				.Select(Path.GetFileNameWithoutExtension)
				.OrderBy(n => n)
				.ToArray();
		}

		public void Save(string name, string text) {
			Directory.CreateDirectory(_path);
			File.WriteAllText(FileOf(name), text, new UTF8Encoding(false));
		}

		/// <summary>
		/// Throws FileNotFoundException for a name never saved.
		/// </summary>
		public string Load(string name) {
			return File.ReadAllText(FileOf(name), Encoding.UTF8);
		}

		private string FileOf(string name) {
			return Path.Combine(_path, name + Extension);
		}
	}
}
