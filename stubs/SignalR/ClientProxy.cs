// Stand-in for SignalR's client proxy: any method called on it is queued as a message for each
// connection it reaches.
using System;
using System.Dynamic;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
    internal class ClientProxy : DynamicObject
    {
        private readonly string hubName;
        private readonly Func<string[]> connectionIds;

        public ClientProxy(string hubName, Func<string[]> connectionIds)
        {
            this.hubName = hubName;
            this.connectionIds = connectionIds;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            foreach (var connectionId in connectionIds())
            {
                GlobalHost.ConnectionManager.Send(connectionId, hubName, binder.Name, args);
            }

            result = Task.FromResult(true);
            return true;
        }
    }
}
