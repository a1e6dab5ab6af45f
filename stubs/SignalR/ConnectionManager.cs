// Stand-in for SignalR's connection manager: finds hubs by name, keeps one context per hub and
// queues the messages of each open connection until that connection's next request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public class ConnectionManager
    {
        private readonly ConcurrentDictionary<string, HubContext> contexts = new ConcurrentDictionary<string, HubContext>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, Type> hubTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, ConcurrentQueue<HubMessage>> connections = new ConcurrentDictionary<string, ConcurrentQueue<HubMessage>>();

        public IHubContext GetHubContext<T>() where T : IHub
        {
            return GetHubContext(GetHubName(typeof(T)));
        }

        public IHubContext GetHubContext(string hubName)
        {
            var type = FindHubType(hubName);
            if (type == null)
            {
                throw new InvalidOperationException("Unknown hub: " + hubName);
            }

            return contexts.GetOrAdd(GetHubName(type), name => new HubContext(name));
        }

        internal static string GetHubName(Type type)
        {
            var attribute = type.GetCustomAttributes(typeof(HubNameAttribute), false).FirstOrDefault() as HubNameAttribute;
            return attribute != null ? attribute.HubName : char.ToLowerInvariant(type.Name[0]) + type.Name.Substring(1);
        }

        internal Type FindHubType(string hubName)
        {
            Type found;
            if (!hubTypes.TryGetValue(hubName, out found))
            {
                found = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(assembly => LoadableTypes(assembly))
                    .FirstOrDefault(type => typeof(Hub).IsAssignableFrom(type) && !type.IsAbstract &&
                        string.Equals(GetHubName(type), hubName, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    hubTypes[hubName] = found;
                }
            }

            return found;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        internal Hub CreateHub(Type type, IPrincipal user, string connectionId)
        {
            var context = (HubContext)GetHubContext(GetHubName(type));
            var hub = (Hub)Activator.CreateInstance(type);
            hub.Context = new HubCallerContext(user, connectionId);
            hub.Clients = context.Clients;
            hub.Groups = context.Groups;
            return hub;
        }

        internal IEnumerable<string> ConnectionIds
        {
            get { return connections.Keys; }
        }

        internal string Connect(string connectionId)
        {
            connectionId = connectionId ?? Guid.NewGuid().ToString();
            connections.GetOrAdd(connectionId, id => new ConcurrentQueue<HubMessage>());
            return connectionId;
        }

        internal void Disconnect(string connectionId)
        {
            ConcurrentQueue<HubMessage> queue;
            connections.TryRemove(connectionId, out queue);
        }

        internal void Send(string connectionId, string hubName, string method, object[] args)
        {
            ConcurrentQueue<HubMessage> queue;
            if (connectionId != null && connections.TryGetValue(connectionId, out queue))
            {
                // Messages wait in this queue until Drain hands them out, unlike SignalR, which
                // pushes them over the connection's transport. An id without a queue drops the
                // message.
                queue.Enqueue(new HubMessage { Hub = hubName, Method = method, Args = JArray.FromObject(args) });
            }
        }

        internal IList<HubMessage> Drain(string connectionId)
        {
            var messages = new List<HubMessage>();
            ConcurrentQueue<HubMessage> queue;
            HubMessage message;
            if (connectionId != null && connections.TryGetValue(connectionId, out queue))
            {
                while (queue.TryDequeue(out message))
                {
                    messages.Add(message);
                }
            }

            return messages;
        }
    }
}
