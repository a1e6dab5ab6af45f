// Stand-in for a SignalR client message: a call of Method on Hub's client side, with its Args.
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubMessage
    {
        public string Hub { get; set; }

        public string Method { get; set; }

        public JArray Args { get; set; }
    }
}
