/*
 * Exposes the show agent's source list, descriptions and images to other processes through one
 * shared service instance that serves concurrent calls. Until the host supplies an agent through
 * SetShowAgent, each lookup returns null, while Ping still succeeds.
 */
using System.ServiceModel;
using Interfaces;
using Visualization;

namespace Visualizer.MainProcessPing
{
    /// <summary>
    /// Hosts IMainProcessPing
    /// Called by secondary processes to verify the visualizer service is running and get information about available sources.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class MainProcessPing : IMainProcessPing
    {
        private IShowAgent _showAgent;

        /// <summary>
        /// Has no body; a call that completes shows the service is reachable.
        /// </summary>
        public void Ping()
        { 
        }

        public string[] GetSourceIDs()
        {
            if (_showAgent != null)
            {
                return _showAgent.GetSourceIDs();
            }
            return null;
        }

        public SourceDescription GetSourceDescription(string id)
        {
            if (_showAgent != null)
            {
                return _showAgent.GetSourceDescription(id);
            }
            return null;
        }

        public byte[] GetSourceImage(string id)
        {
            if (_showAgent != null)
            {
                return _showAgent.GetSourceImage(id);
            }
            return null;
        }

        /// <summary>
        /// Called after the service host is already open, so calls that arrive earlier get null
        /// from the lookups.
        /// </summary>
        public void SetShowAgent(IShowAgent showAgent)
        {
            _showAgent = showAgent;
        }
    }
}
