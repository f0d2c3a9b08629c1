using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Unity.Localization
{
	/// <summary>
	/// The texts of one language by key. Keys are dotted, "Section.Name"; a key with no text shows
	/// as the key itself, followed by the values given for its text. The English table is the
	/// en.txt shipped inside the assembly.
	/// </summary>
	public class Lang
	{
		private const string EnglishResource = "Unity.Localization.en.txt";

		private static Lang _instance;

		private readonly Dictionary<string, string> _texts;

		public Lang(string language, Dictionary<string, string> texts)
		{
			Language = language;
			_texts = texts;
		}

		public static Lang Instance
		{
			get { return _instance ?? (_instance = LoadEnglish()); }
		}

		/// <summary>
		/// Two-letter code of the language, as "en".
		/// </summary>
		public string Language { get; private set; }

		public event Action LanguageChanged;

		public string this[string key]
		{
			get { return GetOrDefault(key, key); }
		}

		public string this[string section, string key]
		{
			get { return this[section + "." + key]; }
		}

		public bool ContainsKey(string key)
		{
			return _texts.ContainsKey(key);
		}

		/// <summary>
		/// The text of section.key, or that key when there is none.
		/// </summary>
		public string TryGetText(string section, string key)
		{
			return this[section, key];
		}

		public string GetOrDefault(string key, string defaultText)
		{
			string text;
			return _texts.TryGetValue(key, out text) ? text : defaultText;
		}

		public string GetOrDefault(string section, string key, string defaultText)
		{
			return GetOrDefault(section + "." + key, defaultText);
		}

		/// <summary>
		/// The text of section.key, else of section.defaultKey, else section.key itself.
		/// </summary>
		public string GetOrDefaultKey(string section, string key, string defaultKey)
		{
			return GetOrDefault(section + "." + key, this[section, defaultKey]);
		}

		/// <summary>
		/// Formats the text of section.key with args. A section with no such key gives way to its
		/// parents: "A.B.C" is tried, then "A.B", then "A"; with none, section.key followed by args.
		/// </summary>
		public string FormatP(string section, string key, params object[] args)
		{
			for(var s = section; ; )
			{
				string text;
				if(_texts.TryGetValue(s + "." + key, out text))
					return Format(text, args);
				var dot = s.LastIndexOf('.');
				if(dot < 0)
					return KeyWithArgs(section + "." + key, args);
				s = s.Substring(0, dot);
			}
		}

		/// <summary>
		/// Swaps in another table and tells the subscribers.
		/// </summary>
		public void Load(string language, TextReader reader)
		{
			Language = language;
			_texts.Clear();
			Parse(reader, _texts);
			if(LanguageChanged != null)
				LanguageChanged();
		}

		/// <summary>
		/// What a key with no text shows: the key followed by args, as "Army.Units 5".
		/// </summary>
		public static string KeyWithArgs(string key, object[] args)
		{
			if(args != null)
				foreach(var arg in args)
					key += " " + arg;
			return key;
		}

		/// <summary>
		/// string.Format that gives the text unformatted when it does not fit the arguments.
		/// </summary>
		public static string Format(string text, object[] args)
		{
			if(args == null || args.Length == 0)
				return text;
			try
			{
				return string.Format(text, args);
			}
			catch(FormatException)
			{
				Debug.LogWarningFormat("Text \"{0}\" does not fit {1} arguments", text, args.Length);
				return text;
			}
		}

		/// <summary>
		/// Reads "key=text" lines; blank lines and lines starting with '#' are skipped.
		/// </summary>
		public static void Parse(TextReader reader, Dictionary<string, string> texts)
		{
			string line;
			while((line = reader.ReadLine()) != null)
			{
				if(line.Length == 0 || line[0] == '#')
					continue;
				var eq = line.IndexOf('=');
				if(eq <= 0)
					continue;
				texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}

		public static string Get2LetterIsoCodeFromSystemLanguage()
		{
			var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			// The invariant culture answers "iv".
			return code.Length == 2 && code != "iv" ? code : "en";
		}

		/// <summary>
		/// Two-letter code of the device's country; empty when the system does not tell.
		/// </summary>
		public static string CountryCode()
		{
			try
			{
				return RegionInfo.CurrentRegion.TwoLetterISORegionName;
			}
			catch(ArgumentException)
			{
				return string.Empty;
			}
		}

		private static Lang LoadEnglish()
		{
			var texts = new Dictionary<string, string>();
			using(var stream = typeof(Lang).Assembly.GetManifestResourceStream(EnglishResource))
			{
				if(stream == null)
					Debug.LogError("Missing " + EnglishResource);
				else
					using(var reader = new StreamReader(stream, Encoding.UTF8))
						Parse(reader, texts);
			}
			return new Lang("en", texts);
		}
	}
}
