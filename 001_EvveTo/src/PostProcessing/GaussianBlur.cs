using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class GaussianBlurProperties
    {
        public GaussianBlurProperties()
        {
            Width = 2f;
        }

        public float Width { get; set; }
    }

    /// <summary>
    /// Separable Gaussian blur of Width pixels: a horizontal pass into a pooled target, then a vertical pass into the result.
    /// </summary>
    public class GaussianBlur : PostProcessorSimple<GaussianBlurProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "GaussianBlur"); }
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

            this.Shader.SetByName("InvTargetSize", new Vector2(1f / InputTexture.Width, 1f / InputTexture.Height));
            this.Shader.SetByName("Width", Properties.Width);

            // The horizontal pass writes a pooled temporary, which the vertical pass reads.
            DX11RenderTarget2D temp = Device.ResourcePool.LockRenderTarget(InputTexture.Width, InputTexture.Height, InputTexture.Format).Element;
            this.Shader.SetBySemantic("INPUTTEXTURE", InputTexture.ShaderView);
            context.RenderTargetStack.Push(temp);
            Device.Primitives.ApplyFullTriVS(context);
            this.Shader.ApplyPass(context, 0);
            Device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();

            this.Shader.SetBySemantic("INPUTTEXTURE", temp.ShaderView);
            context.RenderTargetStack.Push(target);
            Device.Primitives.ApplyFullTriVS(context);
            this.Shader.ApplyPass(context, 1);
            Device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();
            context.CleanUpPS();

            Device.ResourcePool.Unlock(temp);
            return target;
        }
    }
}
