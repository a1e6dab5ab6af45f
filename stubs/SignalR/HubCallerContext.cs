// Stand-in for SignalR's HubCallerContext: the caller's principal and connection id.
using System.Security.Principal;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubCallerContext
    {
        public IPrincipal User { get; private set; }

        public string ConnectionId { get; private set; }

        public HubCallerContext(IPrincipal user, string connectionId)
        {
            User = user;
            ConnectionId = connectionId;
        }
    }
}
