using FeralTic.DX11;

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
