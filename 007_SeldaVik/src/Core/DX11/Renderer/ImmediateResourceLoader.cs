using FeralTic.DX11;

using System;

namespace SeldaVik.Core.DX11.Renderer
{
    /// <summary>
    /// Runs each load task on the device, and each update task on the context, as it is added.
    /// </summary>
    public class ImmediateResourceLoader : IResourceLoader
    {
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public ImmediateResourceLoader(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        public void AddLoadTask(Action<RenderDevice> createAction)
        {
            createAction(device);
        }

        public void AddUpdateTask(Action<RenderContext> updateAction)
        {
            updateAction(context);
        }
    }
}
