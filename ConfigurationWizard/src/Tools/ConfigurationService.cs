/*
 * Reads and rewrites the settings of an installed server, visualizer and worker, whose folders are
 * found through their uninstall registry entries. GetConfig maps a ConfigType to an XML file under
 * those folders, and SaveConfig writes it back, but only over a file that already exists. The
 * public Read and Write methods load a document, change one attribute or element found by XPath or
 * LINQ to XML, and save it; most of them swallow exceptions and return empty or default values.
 * Other members manage a logon scheduled task, restart processes and services, create a desktop
 * shortcut and switch the web app's caption language.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Text;

using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace ConfigurationWizard.Tools
{
	using System.Configuration;

	/// <summary>
	/// Members share only the names set once in the static constructor; each call reads the files
	/// again, so no document is kept between calls.
	/// </summary>
	public static class ConfigurationService
	{
		/// <summary>
		/// args[0] is the program path, so args[1] is the first real argument; only the exact,
		/// case-sensitive value "RU" selects the second pair of names. These names form the
		/// registry keys, so a wrong choice makes every folder lookup return null.
		/// </summary>
		static ConfigurationService()
		{
			var args = Environment.GetCommandLineArgs();
			var isMkRu = !(args.Length > 1) || args[1] != "RU";
			CompanyName = isMkRu ? "Quavezo" : "Raldelin";
			ShortcutName = isMkRu ? "Designer" : "Дизайнер";
		}
		/// <summary>
		/// Name of the root-folder scheduled task that the startup-option methods read, delete and
		/// register.
		/// </summary>
		private const string TaskName = "QuavezoVisualizer";
		/// <summary>
		/// Prefix of the uninstall key names, joined as CompanyName, a space, then the app name.
		/// </summary>
		private static readonly string CompanyName;
		private static readonly string VisualizerAppName = "Quavezo Visualizer 2.0";
		private static readonly string WorkerAppName = "Quavezo Worker 2.0";
		private static readonly string ServerAppName = "Quavezo Server 2.0";
		private static readonly string ShortcutName;

		/// <summary>
		/// Matches caption file names such as "Captions-en.xml", allowing 1 to 30 characters
		/// between the dash and ".xml". It picks caption files in the web app folder and also finds
		/// and replaces the name referenced inside captions.js.
		/// </summary>
		private static readonly Regex _langFileRegex = new Regex(@"Captions-.{1,30}\.xml", RegexOptions.IgnoreCase);

		/// <summary>
		/// Returns null when the file is missing; a malformed file makes Load throw, which most
		/// callers catch.
		/// </summary>
		private static XmlDocument GetConfig(ConfigType configType)
		{
			string folder, configFile;
			var subFolder = string.Empty;

			switch (configType)
			{
				case ConfigType.Rooms:
					folder = GetServerConfigFolder();
					subFolder = "rooms";
					configFile = "rooms.xml";
					break;
				case ConfigType.RoomList:
					folder = GetServerConfigFolder();
					subFolder = "roomlist";
					configFile = "room-list.xml";
					break;
				case ConfigType.Visualizer:
					folder = GetVisualizerFolder();
					configFile = "Configuration.xml";
					break;
				case ConfigType.Repositories:
					folder = GetServerConfigFolder();
					subFolder = "repositories";
					configFile = "repositories.xml";
					break;
				default:
					throw new ArgumentOutOfRangeException("configType");
			}

			// For Visualizer the empty subFolder is skipped by Path.Combine, so folder X gives
			// X\Configuration.xml.
			var configPath = Path.Combine(folder, subFolder, configFile);

			// A null XmlResolver stops external DTDs and entities from being fetched while
			// loading.
			var configDocument = new XmlDocument { XmlResolver = null };
			if (!File.Exists(configPath)) return null;
			configDocument.Load(configPath);
			return configDocument;
		}
		/// <summary>
		/// Uses the same ConfigType-to-path mapping as GetConfig, and the two switches must stay in
		/// step. It writes only when the document, the folder and the target file all exist, so it
		/// never creates a new config file.
		/// </summary>
		private static void SaveConfig(XmlDocument xmlDocument, ConfigType config)
		{
			string folder, configFile;
			var subFolder = string.Empty;

			switch (config)
			{
				case ConfigType.Rooms:
					folder = GetServerConfigFolder();
					subFolder = "rooms";
					configFile = "rooms.xml";
					break;
				case ConfigType.RoomList:
					folder = GetServerConfigFolder();
					subFolder = "roomlist";
					configFile = "room-list.xml";
					break;
				case ConfigType.Visualizer:
					folder = GetVisualizerFolder();
					configFile = "Configuration.xml";
					break;
				case ConfigType.Repositories:
					folder = GetServerConfigFolder();
					subFolder = "repositories";
					configFile = "repositories.xml";
					break;
				default:
					throw new ArgumentOutOfRangeException("config");
			}
			if (xmlDocument == null) return;
			if (string.IsNullOrEmpty(folder)) return;
			var configPath = Path.Combine(folder, subFolder, configFile);
			if (!File.Exists(configPath)) return;
			// UTF8Encoding(false) writes UTF-8 without a byte order mark, and the writer replaces
			// the existing file contents.
			using (var xtw = new XmlTextWriter(configPath, new UTF8Encoding(false)))
			{
				xmlDocument.Save(xtw);
			}
		}

		/// <summary>
		/// Round-trips through the serialized text so the parameter edits can use LINQ to XML; a
		/// null input gives null.
		/// </summary>
		private static XDocument XmlDocumentToXDocument(XmlDocument doc)
		{
			return doc == null ? null : XDocument.Parse(doc.OuterXml);
		}

		/// <summary>
		/// Reverse conversion for SaveConfig; doc must not be null.
		/// </summary>
		private static XmlDocument XDocumentToXmlDocument(XDocument doc)
		{
			var result = new XmlDocument { XmlResolver = null };
			result.LoadXml(doc.ToString());
			return result;
		}

		#region Server Configuration

		/// <summary>
		/// Tries the native uninstall key first, then the Wow6432Node one. Returns null when
		/// neither key exists, an empty string when the key has no InstallLocation, and otherwise
		/// the value with surrounding quotes trimmed.
		/// </summary>
		private static string GetServerFolder()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + CompanyName + " " + ServerAppName);
			if (key == null)
			{
				key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + CompanyName + " " + ServerAppName);
				if (key == null) return null;
			}
			var location = key.GetValue("InstallLocation") as string;
			return location == null ? string.Empty : location.Trim('"');
		}

		/// <summary>
		/// Returns an empty string rather than null when the server is not installed, which makes
		/// SaveConfig skip the write.
		/// </summary>
		private static string GetServerConfigFolder()
		{
			var serverFolder = GetServerFolder();
			if (serverFolder == null) return string.Empty;
			return Path.Combine(serverFolder, "config");
		}

		/// <summary>
		/// Reads the captions.js text and maps each matching caption XML file name to the name
		/// attribute of its root element. Returns null when the server is not installed; a missing
		/// file, or a root without a name attribute, throws to the caller.
		/// </summary>
		public static LanguageInfo GetLanguageInfo()
		{
			var serverFolder = GetServerFolder();
			if (serverFolder == null) return null;

			var quavezoFolder = Path.Combine(serverFolder, @"tomcat\webapps\quavezo");

			var webAppDirectory = new DirectoryInfo(quavezoFolder);

			var languageFiles = webAppDirectory.GetFiles().Where(x => _langFileRegex.IsMatch(x.Name));

			var languageInfo = new LanguageInfo
			{
				JsFilePath = Path.Combine(quavezoFolder, @"captions.js"),
			};
			languageInfo.JsFile = File.ReadAllText(languageInfo.JsFilePath);

			languageInfo.AvaliableLanguages = languageFiles.Select(x => new { x.Name, Value = XDocument.Load(x.FullName).Root.Attribute("name").Value })
				.ToDictionary(x => x.Name, x => x.Value);

			// The selected entry is the first caption name found in captions.js, compared
			// case-sensitively, unlike the regex. With no match, FirstOrDefault gives a default
			// pair whose Key and Value are null.
			languageInfo.SelectedLanguage = languageInfo.AvaliableLanguages.Where(x => x.Key.Equals(_langFileRegex.Match(languageInfo.JsFile).Value)).FirstOrDefault();
			return languageInfo;
		}

		/// <summary>
		/// Replaces every caption file name in captions.js with the selected key and overwrites the
		/// file; a default SelectedLanguage with a null Key makes Replace throw.
		/// </summary>
		public static void SaveLanguage(LanguageInfo languageInfo)
		{
			languageInfo.JsFile = _langFileRegex.Replace(languageInfo.JsFile, languageInfo.SelectedLanguage.Key);
			File.WriteAllText(languageInfo.JsFilePath, languageInfo.JsFile);
		}

		/// <summary>
		/// Returns an empty string when the file or root is missing, but null when the license
		/// attribute is absent or any exception occurs.
		/// </summary>
		public static string ReadLicense()
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.RoomList);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return string.Empty;

				var attribute = xmlDocument.DocumentElement.SelectSingleNode("//room-list/@license");
				return attribute == null ? null : attribute.Value;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Only updates an existing license attribute and never adds one; errors are swallowed.
		/// </summary>
		public static void WriteLicense(string license)
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.RoomList);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

				var attribute = xmlDocument.DocumentElement.SelectSingleNode("//room-list/@license");
				if (attribute == null)
					return;

				attribute.Value = license;
				SaveConfig(xmlDocument, ConfigType.RoomList);
			}
			catch (Exception)
			{

			}
		}

		public static string ReadServerIp()
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.RoomList);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return string.Empty;

				var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//room-list/room[1]/@url");
				if (xmlNode == null)
					return string.Empty;

				if (xmlNode.Value == null)
					return string.Empty;

				var uri = new Uri(xmlNode.Value);
				return uri.Host;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}


		/// <summary>
		/// The content store goes at the root of the first ready fixed drive, and its path becomes
		/// a URL path: "C:\QuavezoContent" becomes "C/QuavezoContent/".
		/// </summary>
		private static void ConfigureRepo(string ip)
		{
			// The drive order from GetDrives decides which drive is used; if no fixed drive is
			// ready, repoUrl stays null and the repository path is reset to empty.
			var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Fixed && d.IsReady);
			string repoUrl = null;
			if (drive != null)
			{
				var repoPath = Path.Combine(drive.RootDirectory.Name, "QuavezoContent");
				if (!Directory.Exists(repoPath))
				{
					Directory.CreateDirectory(repoPath);
				}
				// The EndsWith check leaves exactly one trailing slash.
				repoUrl = repoPath.Replace(":", "").Replace('\\', '/');
				if (!repoUrl.EndsWith("/"))
				{
					repoUrl += "/";
				}
			}
			
			var xmlDocument = GetConfig(ConfigType.Repositories);

			if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

			var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//repositories/repository[@name='Repo']/@url");

			if (xmlNode == null)
				return;

			xmlNode.Value = new UriBuilder(xmlNode.Value) {Host = ip, Path = repoUrl ?? string.Empty}.Uri.AbsoluteUri;

			SaveConfig(xmlDocument, ConfigType.Repositories);
		}
		/// <summary>
		/// If url is missing nothing changes, and if repourl is missing ConfigureRepo does not run.
		/// An exception at any step silently stops the remaining steps.
		/// </summary>
		public static void WriteServerIp(string ip)
		{
			try
			{

				var xmlDocument = GetConfig(ConfigType.RoomList);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

				var xmlNodeUrl = xmlDocument.DocumentElement.SelectSingleNode("//room-list/room[1]/@url");
				var xmlNodeRepoUrl = xmlDocument.DocumentElement.SelectSingleNode("//room-list/room[1]/@repourl");
				if (xmlNodeUrl == null)
					return;

				xmlNodeUrl.Value = new UriBuilder(xmlNodeUrl.Value) { Host = ip }.Uri.AbsoluteUri;
				// Saving right after the url change keeps it even if the repourl update then
				// throws.
				SaveConfig(xmlDocument, ConfigType.RoomList);

				if (xmlNodeRepoUrl == null)
					return;

				xmlNodeRepoUrl.Value = new UriBuilder(xmlNodeRepoUrl.Value) { Host = ip }.Uri.AbsoluteUri;

				SaveConfig(xmlDocument, ConfigType.RoomList);

				ConfigureRepo(ip);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Sets both the size and the designer-size parameters in rooms.xml to the same value and
		/// skips any that are missing; with no catch, load and save errors reach the caller.
		/// </summary>
		public static void WriteDisplaySize(string size)
		{
			var xDocument = XmlDocumentToXDocument(GetConfig(ConfigType.Rooms));
			var xmlDocument = GetConfig(ConfigType.Rooms);

			if (xDocument == null || xDocument.Root == null) return;

			var field = xDocument.Root.Descendants("parameter").FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == "size");
			var designerField = xDocument.Root.Descendants("parameter").FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == "designer-size");
			if(field != null) field.Value = size;
			if (designerField != null) designerField.Value = size;
			SaveConfig(XDocumentToXmlDocument(xDocument), ConfigType.Rooms);
		}

		/// <summary>
		/// These thin wrappers map each setting to a parameter name in rooms.xml.
		/// </summary>
		public static void WriteCubesLayout(string value)
		{
			WriteParameter("cubes", value);
		}

		public static string ReadCubesLayout()
		{
			return ReadParameter("cubes");
		}

		public static void WriteGridSpacing(string value)
		{
			WriteParameter("grid-spacing", value);
		}

		public static string ReadGridSpacing()
		{
			return ReadParameter("grid-spacing");
		}

		/// <summary>
		/// Setting Value replaces all child content of the first parameter whose name attribute
		/// matches. No parameter is created when it is absent, yet the document is still saved;
		/// errors reach the caller.
		/// </summary>
		private static void WriteParameter(string name, string value)
		{
			var xDocument = XmlDocumentToXDocument(GetConfig(ConfigType.Rooms));


			if (xDocument == null || xDocument.Root == null) return;

			var field = xDocument.Root.Descendants("parameter").FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == name);
			if (field != null) field.Value = value;
			SaveConfig(XDocumentToXmlDocument(xDocument), ConfigType.Rooms);
		}

		/// <summary>
		/// Returns an empty string for a missing file, a missing parameter or any error, so callers
		/// cannot tell absent from empty.
		/// </summary>
		private static string ReadParameter(string name)
		{
			try
			{
				var xDocument = XmlDocumentToXDocument(GetConfig(ConfigType.Rooms));
				if (xDocument == null || xDocument.Root == null) return string.Empty;
				var field = xDocument.Root.Descendants("parameter").FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == name);
				return field != null ? field.Value : string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Starts RestartService.exe from the server's tomcat\bin with the service name and does
		/// not wait for it; does nothing when the server or the tool is missing.
		/// </summary>
		public static void RestartServer()
		{
			try
			{
				var serverFolder = GetServerFolder();
				if (serverFolder == null)
					return;
				var restartServicePath = Path.Combine(serverFolder, @"tomcat\bin\RestartService.exe");

				if (!File.Exists(restartServicePath))
				{
					return;
				}

				var startInfo = new System.Diagnostics.ProcessStartInfo(restartServicePath) { Arguments = "QuaveZoServer" };
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (Exception)
			{

			}
		}

		#endregion

		#region Visualizer Configuration

		/// <summary>
		/// Same lookup as GetServerFolder, but this one also returns null when InstallLocation is
		/// missing.
		/// </summary>
		private static string GetVisualizerFolder()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + CompanyName + " " + VisualizerAppName);
			if (key == null)
			{
				key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + CompanyName + " " + VisualizerAppName);
				if (key == null) return null;
			}
			var location = key.GetValue("InstallLocation") as string;
			return location == null ? null : location.Trim('"');
		}

		public static bool ReadVisualizerBackgroundOption()
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.Visualizer);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return false;

				var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//ShowBackgroundForm");
				// Convert.ToBoolean accepts "true" or "false" in any case; other text throws,
				// which gives false.
				return xmlNode != null && Convert.ToBoolean(xmlNode.InnerText);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void WriteVisualizerBackgroundOption(bool backgroundOption)
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.Visualizer);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

				var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//ShowBackgroundForm");
				if (xmlNode == null)
					return;
				
				// Lowercased so the file holds "true" or "false" rather than "True" or "False".
				xmlNode.InnerText = Convert.ToString(backgroundOption).ToLower();
				SaveConfig(xmlDocument, ConfigType.Visualizer);
			}
			catch (Exception)
			{

			}
		}

		public static void WriteVisualizerIp(string ip)
		{
			try
			{
				var xmlDocument = GetConfig(ConfigType.Visualizer);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

				var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//Server");
				if (xmlNode == null)
					return;

				// Only the host of the Server URL changes; the scheme, port and path are kept.
				xmlNode.InnerText = new UriBuilder(xmlNode.InnerText) { Host = ip }.Uri.AbsoluteUri;
				SaveConfig(xmlDocument, ConfigType.Visualizer);
			}
			catch (Exception)
			{

			}
		}

		public static bool ReadVisualizerStartupOption()
		{
			try
			{
				using (var service = new TaskService())
				{
					// True when a task with exactly this name exists in the root folder; any
					// scheduler error gives false.
					return service.RootFolder.Tasks.FirstOrDefault(t => t.Name.Equals(TaskName)) != null;
				}

			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void WriteVisualizerStartupOption(bool startupOption)
		{
			try
			{
				using (var ts = new TaskService())
				{
					// Always deletes first, and false means no exception when the task is absent,
					// so passing false just removes the task. If the folder or exe is missing
					// later on, the old task is already gone and nothing replaces it.
					ts.RootFolder.DeleteTask(TaskName, false);

					if (startupOption)
					{
						TaskDefinition td = ts.NewTask();
						td.RegistrationInfo.Description = "Launch Quavezo on user logon";
						td.Triggers.Add(new LogonTrigger());

						var visualizerPath = GetVisualizerFolder();
						if (visualizerPath == null)
							return;

						// The task runs at user logon with the highest privileges, using the
						// install folder as the working directory.
						td.Principal.RunLevel = TaskRunLevel.Highest;
							
						var appPath = Path.Combine(visualizerPath, "Visualizer.exe");

						if (!File.Exists(appPath))
							return;

						td.Actions.Add(new ExecAction(appPath, null, visualizerPath));
						
						ts.RootFolder.RegisterTaskDefinition(TaskName, td);
					}
				}
			}
			catch (Exception)
			{

			}
		}

		public static void RestartVisualizer()
		{
			try
			{
				// Kills only the first process named Visualizer, then sleeps 7000 ms before
				// starting a new instance, which it does not wait for.
				var visualizers = System.Diagnostics.Process.GetProcessesByName("Visualizer");
				if (visualizers.Any())
				{
					var visualizer = visualizers.First();
					visualizer.Kill();

					// ReSharper disable once MagicNumber
					System.Threading.Thread.Sleep(7000);
				}
				var visualizerPath = GetVisualizerFolder();
				if (visualizerPath == null)
					return;

				var appPath = Path.Combine(visualizerPath, "Visualizer.exe");

				if (!File.Exists(appPath))
					return;

				var startInfo = new System.Diagnostics.ProcessStartInfo(appPath) { WorkingDirectory = visualizerPath };
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (Exception)
			{

			}
		}

		public static void CreateVisualizerShortcutToDesktop()
		{
			try
			{
				var shortcutFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), ShortcutName + ".lnk");
				var xmlDocument = GetConfig(ConfigType.RoomList);
				if (xmlDocument == null || xmlDocument.DocumentElement == null) return;

				var xmlNode = xmlDocument.DocumentElement.SelectSingleNode("//room-list/room[1]/@url");
				if (xmlNode == null)
					return;

				if (xmlNode.Value == null)
					return;

				var uri = new Uri(xmlNode.Value);
				var designerUrl = new Uri(uri, "designer").AbsoluteUri;


				// Any existing shortcut is replaced, and it is written through the WScript.Shell
				// COM object on the all-users desktop.
				if (File.Exists(shortcutFile)) File.Delete(shortcutFile);

				dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
				dynamic shortcut = shell.CreateShortcut(shortcutFile);
				shortcut.Description = ShortcutName;
				var server = GetServerFolder();
				if (server != null)
					shortcut.IconLocation = Path.Combine(server, "logo.ico");
				shortcut.TargetPath = designerUrl;

				shortcut.Save();
			}
			catch (Exception)
			{

			}
		}

		#endregion

		#region Worker Configuration

		/// <summary>
		/// Same as RestartServer but passes the worker service name in quotes, because the name
		/// contains a space.
		/// </summary>
		public static void RestartWorker()
		{
			try
			{
				var serverFolder = GetServerFolder();
				if (serverFolder == null)
					return;
				var restartServicePath = Path.Combine(serverFolder, @"tomcat\bin\RestartService.exe");

				if (!File.Exists(restartServicePath))
				{
					return;
				}

				var startInfo = new System.Diagnostics.ProcessStartInfo(restartServicePath) { Arguments = "\"Quavezo Worker\"" };
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (Exception)
			{

			}
		}

		#endregion
	}
}
