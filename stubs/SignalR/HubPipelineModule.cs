// Stand-in for SignalR's HubPipelineModule: hooks run before a hub's connect, disconnect and reconnect.
namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>
    /// Unlike SignalR's module, this stub has no incoming, outgoing or error hooks.
    /// </summary>
    public abstract class HubPipelineModule
    {
        protected virtual bool OnBeforeConnect(IHub hub)
        {
            return true;
        }

        protected virtual bool OnBeforeDisconnect(IHub hub)
        {
            return true;
        }

        protected virtual bool OnBeforeReconnect(IHub hub)
        {
            return true;
        }

        internal bool BeforeConnect(IHub hub)
        {
            return OnBeforeConnect(hub);
        }

        internal bool BeforeDisconnect(IHub hub)
        {
            return OnBeforeDisconnect(hub);
        }

        internal bool BeforeReconnect(IHub hub)
        {
            return OnBeforeReconnect(hub);
        }
    }
}
