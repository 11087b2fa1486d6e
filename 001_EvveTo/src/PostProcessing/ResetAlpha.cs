using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class ResetAlphaProperties
    {
        public ResetAlphaProperties()
        {
            Alpha = 1f;
        }

        public float Alpha { get; set; }
    }

    /// <summary>
    /// Sets the alpha channel of the input to Alpha, keeping its colour.
    /// </summary>
    public class ResetAlpha : PostProcessorSimple<ResetAlphaProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "ResetAlpha"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// The target is locked from the pool at the size and format of the input, so InputTexture
        /// must be set first; the caller unlocks it.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            DX11RenderTarget2D target = Device.ResourcePool.LockRenderTarget(InputTexture.Width, InputTexture.Height, InputTexture.Format).Element;

            this.Shader.SetByName("Alpha", Properties.Alpha);
            this.Shader.SetBySemantic("INPUTTEXTURE", InputTexture.ShaderView);

            context.RenderTargetStack.Push(target);
            Device.Primitives.ApplyFullTriVS(context);
            this.Bind(context);
            Device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();

            return target;
        }
    }
}
