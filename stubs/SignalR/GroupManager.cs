// Stand-in for SignalR's group manager: the groups of one hub, each a set of connection ids.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class GroupManager
    {
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> groups = new ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>();

        public Task Add(string connectionId, string groupName)
        {
            // A null connection id is skipped here and in Remove, unlike SignalR's group manager,
            // which throws ArgumentNullException.
            if (connectionId != null)
            {
                groups.GetOrAdd(groupName, name => new ConcurrentDictionary<string, bool>())[connectionId] = true;
            }

            return Task.FromResult(true);
        }

        public Task Remove(string connectionId, string groupName)
        {
            ConcurrentDictionary<string, bool> members;
            bool removed;
            if (connectionId != null && groups.TryGetValue(groupName, out members))
            {
                members.TryRemove(connectionId, out removed);
            }

            return Task.FromResult(true);
        }

        internal IEnumerable<string> Members(string groupName)
        {
            ConcurrentDictionary<string, bool> members;
            return groups.TryGetValue(groupName, out members) ? members.Keys : new string[0];
        }
    }
}
