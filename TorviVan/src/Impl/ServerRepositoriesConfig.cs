/*
 * Points a repositories config at an XML file, by default under the current directory. Initialize
 * loads that file and wraps its root in a Repositories model, reporting any failure as false.
 */
using System;
using System.Xml.Linq;
using TorviVan.ConfigComponents.Repositories;
using TorviVan.Tools;

namespace TorviVan.Impl
{
	public class ServerRepositoriesConfig : AbstractConfig
	{
		public sealed override string DirectoryName => @"\repositories";

		public sealed override string FileName => @"\repositories.xml";

		public ServerRepositoriesConfig()
		{
			Type = ConfigType.ServerRepositories;
			// DirectoryName and FileName both begin with a backslash, so a working directory of
			// C:\app gives C:\app\repositories\repositories.xml.
			ConfigInfo = new ConfigInfo
			{
				Path = Environment.CurrentDirectory + DirectoryName + FileName
			};
		}

		/// <summary>
		/// A call with no arguments binds to the parameterless constructor, because C# overload
		/// resolution prefers it over one that needs an optional argument filled in.
		/// </summary>
		public ServerRepositoriesConfig(ConfigInfo configInfo = null)
		{
			Type = ConfigType.ServerRepositories;
			if (configInfo == null)
				ConfigInfo = new ConfigInfo
				{
					Path = Environment.CurrentDirectory + DirectoryName + FileName
				};
			else
				ConfigInfo = configInfo;
		}

		public ConfigComponents.Repositories.Repositories Repositories { get; private set; }

		public override bool Initialize()
		{
			try
			{
				// FilePath is set before loading, so it holds the path even when the load fails.
				FilePath = ConfigInfo.Path;
				Document = XDocument.Load(ConfigInfo.Path);
				Repositories = new ConfigComponents.Repositories.Repositories(Document.Root);
				return true;
			}
			catch
			{
				// Any exception gives false, and Repositories keeps whatever value it had before.
				return false;
			}
		}
	}
}
