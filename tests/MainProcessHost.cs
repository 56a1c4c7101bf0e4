using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Interfaces;
using NetTools;
using Persistence.XSD.Command;
using Visualization;

namespace Tests
{
    /// <summary>
    /// Plays the Visualizer's endpoints for plugin processes: mainprocessping keeps them alive and
    /// longpollclient collects the commands they send.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class MainProcessHost : IMainProcessPing, ILongPollClient, IDisposable
    {
        private readonly ServiceHost _host;
        public readonly List<commandType> Commands = new List<commandType>();

        public MainProcessHost()
        {
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(IMainProcessPing), new NetTcpBinding(SecurityMode.None),
                LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping"));
            _host.AddServiceEndpoint(typeof(ILongPollClient), new NetTcpBinding(SecurityMode.None) { ReaderQuotas = { MaxStringContentLength = 300000 } },
                LocalEndpoint.Address("net.pipe://localhost/visualizer/longpollclient"));
            _host.Open();
        }

        public commandType WaitForCommand(Func<commandType, bool> match, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                lock (Commands)
                    foreach (var command in Commands)
                        if (match(command)) return command;
                Thread.Sleep(100);
            }
            return null;
        }

        public void SendChangeCommand(commandType command)
        {
            lock (Commands) Commands.Add(command);
        }

        public void Ping() { }
        public string[] GetSourceIDs() { return new string[0]; }
        public SourceDescription GetSourceDescription(string id) { return null; }
        public byte[] GetSourceImage(string id) { return null; }

        public void Dispose()
        {
            _host.Close();
        }
    }
}
