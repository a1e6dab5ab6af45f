// Stand-in for SignalR's GlobalHost: the one connection manager and hub pipeline of the process.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly ConnectionManager connectionManager = new ConnectionManager();
        private static readonly HubPipeline hubPipeline = new HubPipeline();

        public static ConnectionManager ConnectionManager
        {
            get { return connectionManager; }
        }

        public static HubPipeline HubPipeline
        {
            get { return hubPipeline; }
        }
    }
}
