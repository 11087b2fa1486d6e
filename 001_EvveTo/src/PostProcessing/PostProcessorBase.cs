using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.PostProcessing
{
    /// <summary>
    /// A post-processing unit: loaded once on a device (OnLoad), then Process renders it into a
    /// target it returns.
    /// </summary>
    public abstract class PostProcessorBase<TProperties> : IDisposable
    {
        protected RenderDevice Device { get; private set; }

        protected IEffectManager ShaderManager { get; private set; }

        public TProperties Properties { get; set; }

        public void Initialize(RenderDevice device, IEffectManager shaderManager)
        {
            this.Device = device;
            this.ShaderManager = shaderManager;
            this.OnInitialize();
            this.OnLoad();
        }

        /// <summary>
        /// Runs before OnLoad; a base class loads what its subclasses read in OnLoad here.
        /// </summary>
        protected virtual void OnInitialize()
        {
        }

        protected abstract void OnLoad();

        public abstract DX11RenderTarget2D Process(RenderContext context);

        public virtual void Dispose()
        {
        }
    }
}
