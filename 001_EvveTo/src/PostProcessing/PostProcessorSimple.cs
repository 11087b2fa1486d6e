using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.PostProcessing
{
    /// <summary>
    /// A post-processing unit with one effect, found by ShaderPath when it is initialized.
    /// </summary>
    public abstract class PostProcessorSimple<TProperties> : PostProcessorBase<TProperties>
    {
        protected EffectInstance Shader { get; private set; }

        protected abstract ShaderElement ShaderPath { get; }

        protected override void OnInitialize()
        {
            this.Shader = this.ShaderManager.GetInstance(this.Device, this.ShaderPath);
        }

        /// <summary>
        /// Applies the first pass of the effect to the context.
        /// </summary>
        protected void Bind(RenderContext context)
        {
            this.Shader.ApplyPass(context, 0);
        }

        /// <summary>
        /// One full-screen pass of the effect over the input into a target locked from the pool at
        /// the size and format of the input; the caller unlocks it.
        /// </summary>
        protected DX11RenderTarget2D DrawFullScreen(RenderContext context, IDxTexture2D input)
        {
            DX11RenderTarget2D target = Device.ResourcePool.LockRenderTarget(input.Width, input.Height, input.Format).Element;
            this.Shader.SetBySemantic("INPUTTEXTURE", input.ShaderView);
            context.RenderTargetStack.Push(target);
            Device.Primitives.ApplyFullTriVS(context);
            this.Bind(context);
            Device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();
            return target;
        }

        public override void Dispose()
        {
            if (this.Shader != null)
            {
                this.Shader.Dispose();
                this.Shader = null;
            }
        }
    }
}
