// Stand-in for SignalR's IHubContext: reaches a hub's clients from outside a call.
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        HubConnectionContext Clients { get; }
        GroupManager Groups { get; }
    }
}
