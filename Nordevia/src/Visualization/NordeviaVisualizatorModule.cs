/*
 * Tracks two things for each shown source id: the input id from its metadata and the communication
 * channel to the process hosting it. Preview and position queries are forwarded over that channel.
 * Each dictionary has its own lock; _ShowSource fills both and _CloseSource removes both entries.
 * Init also starts this same assembly as a separate process with the argument InputsFetcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Interfaces;
using Persistence.XSD;
using Plugins.ImplImport;
using Plugins.ProcessCommunication;
using Visualization;

namespace Nordevia.Visualization
{
	class NordeviaVisualizatorModule : VisualizatorModule
	{
		private readonly Dictionary<string, string> _sourceIdToInputId = new Dictionary<string, string>();
		private readonly object _inputsLock = new object();

		private Dictionary<string, PluginProcessContract> _communicationChannels = new Dictionary<string, PluginProcessContract>();
		private readonly object _communicationChannelsLock = new object();

		public override void Init()
		{
			base.Init();
			var startInfo = new ProcessStartInfo
				{
					Arguments = "InputsFetcher",
					FileName = this.GetType().Assembly.Location
				};
			Process.Start(startInfo);
		}

		public override bool NeedCustomSourcePreview()
		{
			return true;
		}

		/// <summary>
		/// An unknown id makes the first lookup throw, which is caught and returned as null. An
		/// empty input id or a missing channel also gives null.
		/// </summary>
		public override byte[] GetCustomSourcePreview(string id)
		{
			try
			{
				string inputID;
				lock (_inputsLock)
				{
					inputID = _sourceIdToInputId[id];
				}
				if (! string.IsNullOrEmpty(inputID))
				{
					PluginProcessContract communicationChannel = null;
					lock (_communicationChannelsLock)
					{
						communicationChannel = _communicationChannels.ContainsKey(id) ? _communicationChannels[id] : null;
					}
					return communicationChannel?.GetPreviewImage();
				}
				return null;
			}
			catch (Exception ex)
			{
				  return null;
			}
		}

		protected override void _ShowSource(sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
		{
			base._ShowSource(source, sourceCreator, wrapper);

			// First throws when the metadata lacks an inputID parameter; the base has already
			// shown the source by then, so neither map gets an entry.
			var inputID = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
			lock (_inputsLock)
			{
				_sourceIdToInputId[source.id] = inputID;	
			}
			lock(_communicationChannelsLock)
			{
				_communicationChannels[source.id] = wrapper.communicateChannel;	
			}
		}

		protected override void _CloseSource(Wrapper wrapper)
		{
			base._CloseSource(wrapper);

			lock (_inputsLock)
			{
				if (_sourceIdToInputId.ContainsKey(wrapper.ID))
					_sourceIdToInputId.Remove(wrapper.ID);
			}

			lock(_communicationChannelsLock)
			{
				if (_communicationChannels.ContainsKey(wrapper.ID))
					_communicationChannels.Remove(wrapper.ID);
			}
		}

		/// <summary>
		/// Returns null when no channel is registered for the id or when the remote call throws.
		/// </summary>
		public override SourceDescription GetSourceDescription(string id)
		{
			try
			{
				PluginProcessContract communicationChannel = null;
				lock (_communicationChannelsLock)
				{
					communicationChannel = _communicationChannels.ContainsKey(id) ? _communicationChannels[id] : null;
				}
				return communicationChannel?.GetSourceDescription();
			}
			catch (Exception ex)
			{
				return null;
			}
		}
	}
}
