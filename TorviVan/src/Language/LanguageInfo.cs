/*
 * Lazily builds one shared instance that lists the caption XML files found in a fixed web-app
 * folder relative to the working directory, mapping each file name to its root element's name
 * attribute. The selected language is the entry whose file name appears in captions.js. Save
 * rewrites that reference in the script with the chosen file name and writes the script back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TorviVan.Language
{
	public class LanguageInfo
	{
		private static LanguageInfo _instance;
		/// <summary>
		/// Matches names such as "Captions-en.xml": 1 to 30 characters between the dash and ".xml",
		/// with letter case ignored.
		/// </summary>
		private static readonly Regex _langFileRegex = new Regex(@"Captions-.{1,30}\.xml", RegexOptions.IgnoreCase);

		public static LanguageInfo Instance
		{
			get
			{
				// There is no locking; the first access does all the file reads, so any IO or XML
				// exception surfaces here.
				if(_instance == null)
					_instance = Create();
				return _instance;
			}
		}

		private Dictionary<string, string> _availableLanguages;
		private KeyValuePair<string, string> _selectedLanguage;
		private string _jsFile;
		private string _jsFilePath;

		public Dictionary<string, string> AvaliableLanguages
		{
			get => _availableLanguages;
			set => _availableLanguages = value;
		}

		public KeyValuePair<string, string> SelectedLanguage
		{
			get => _selectedLanguage;
			set => _selectedLanguage = value;
		}

		public string JsFile
		{
			get => _jsFile;
			set => _jsFile = value;
		}

		public string JsFilePath
		{
			get => _jsFilePath;
			set => _jsFilePath = value;
		}

		private static LanguageInfo Create()
		{
			var di = new DirectoryInfo(@"..\tomcat\webapps\polywall");
			var langfiles = di.GetFiles().Where(x => _langFileRegex.IsMatch(x.Name));

			var languageInfo = new LanguageInfo();
			languageInfo.JsFilePath = Path.Combine(@"..\tomcat\webapps\polywall", "captions.js");
			languageInfo.JsFile = File.ReadAllText(languageInfo.JsFilePath);

			languageInfo.AvaliableLanguages = langfiles.Select(x=>new{x.Name, Value = XDocument.Load(x.FullName).Root.Attribute("name").Value})
				.ToDictionary(x=>x.Name, x=>x.Value);

			// The first captions file name found in the script picks the entry; if none matches,
			// FirstOrDefault gives a default pair whose key and value are null.
			languageInfo.SelectedLanguage = languageInfo.AvaliableLanguages.Where(x => x.Key.Equals(_langFileRegex.Match(languageInfo.JsFile).Value))
				.FirstOrDefault();

			return languageInfo;
		}

		public void Save()
		{
			// Every match in the script is replaced with the selected file name, not only the
			// first.
			JsFile = _langFileRegex.Replace(JsFile, SelectedLanguage.Key);
			File.WriteAllText(JsFilePath, JsFile);
		}
	}
}
