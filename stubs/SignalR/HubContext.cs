// Stand-in for SignalR's hub context: the clients and groups of one hub.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    internal class HubContext : IHubContext
    {
        public HubConnectionContext Clients { get; private set; }

        public GroupManager Groups { get; private set; }

        public HubContext(string hubName)
        {
            Groups = new GroupManager();
            Clients = new HubConnectionContext(hubName, Groups);
        }
    }
}
