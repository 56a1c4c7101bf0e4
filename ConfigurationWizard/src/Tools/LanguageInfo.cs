/*
 * Carries caption language state from GetLanguageInfo to SaveLanguage.
 */
using System.Collections.Generic;

namespace ConfigurationWizard.Tools
{
	public class LanguageInfo
	{
		/// <summary>
		/// Keys are caption file names; values are their display names.
		/// </summary>
		public Dictionary<string, string> AvaliableLanguages { get; set; }
		public KeyValuePair<string, string> SelectedLanguage { get; set; }
		public string JsFile { get; set; }
		public string JsFilePath { get; set; }
	}
}
