// Stand-in for SignalR's hub pipeline: the modules that the transport runs, in the order added.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public class HubPipeline
    {
        private readonly List<HubPipelineModule> modules = new List<HubPipelineModule>();

        public HubPipeline AddModule(HubPipelineModule module)
        {
            lock (modules)
            {
                modules.Add(module);
            }

            return this;
        }

        internal bool Run(Func<HubPipelineModule, bool> step)
        {
            lock (modules)
            {
                return modules.ToArray().All(step);
            }
        }
    }
}
