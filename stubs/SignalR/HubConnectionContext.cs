// Stand-in for SignalR's hub clients: All, a group or one connection, each a dynamic proxy.
using System.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubConnectionContext
    {
        private readonly string hubName;
        private readonly GroupManager groups;

        internal HubConnectionContext(string hubName, GroupManager groups)
        {
            this.hubName = hubName;
            this.groups = groups;
        }

        public dynamic All
        {
            get { return new ClientProxy(hubName, () => GlobalHost.ConnectionManager.ConnectionIds.ToArray()); }
        }

        /// <summary>
        /// Unlike SignalR, this stub takes no connection ids to exclude.
        /// </summary>
        public dynamic Group(string groupName)
        {
            return new ClientProxy(hubName, () => groups.Members(groupName).ToArray());
        }

        public dynamic Client(string connectionId)
        {
            return new ClientProxy(hubName, () => new[] { connectionId });
        }
    }
}
