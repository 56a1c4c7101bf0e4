namespace NetTools
{
    /// <summary>
    /// Named pipes do not work under Mono's WCF, so an endpoint the code names
    /// net.pipe://localhost/visualizer/&lt;name&gt; is served over net.tcp on 127.0.0.1, on a port
    /// derived from &lt;name&gt;: both ends agree without exchanging anything. The ports stay below
    /// Linux's ephemeral range (from 32768), where a client that polls before the server listens can
    /// connect to itself and take the server's port.
    /// </summary>
    public static class LocalEndpoint
    {
        public static string Address(string pipeAddress)
        {
            var name = pipeAddress.Substring(pipeAddress.LastIndexOf('/') + 1);
            uint hash = 2166136261;
            foreach (var c in name)
                hash = (hash ^ c) * 16777619;
            return "net.tcp://127.0.0.1:" + (20000 + hash % 12000) + "/visualizer/" + name;
        }
    }
}
