// Stand-in for SignalR's HubNameAttribute: the name clients call a hub by.
using System;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public string HubName { get; private set; }

        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }
    }
}
