// Stand-in for SignalR's Hub: the transport sets Context, Clients and Groups before each call.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IHub
    {
        public HubCallerContext Context { get; internal set; }

        public HubConnectionContext Clients { get; internal set; }

        public GroupManager Groups { get; internal set; }
    }
}
