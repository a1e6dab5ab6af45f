// Stand-in for SignalR's IHub: only what CGWeb calls.
namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub
    {
        HubCallerContext Context { get; }
        HubConnectionContext Clients { get; }
        GroupManager Groups { get; }
    }
}
