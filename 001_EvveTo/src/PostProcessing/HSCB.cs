using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class HSCBProperties
    {
        public HSCBProperties()
        {
            Hue = 0f;
            Saturation = 1f;
            Contrast = 1f;
            Brightness = 0f;
        }

        public float Hue { get; set; }

        public float Saturation { get; set; }

        public float Contrast { get; set; }

        public float Brightness { get; set; }
    }

    /// <summary>
    /// Hue, saturation, contrast and brightness of the input.
    /// </summary>
    public class HSCB : PostProcessorSimple<HSCBProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "HSCB"); }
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

            this.Shader.SetByName("Hue", Properties.Hue);
            this.Shader.SetByName("Saturation", Properties.Saturation);
            this.Shader.SetByName("Contrast", Properties.Contrast);
            this.Shader.SetByName("Brightness", Properties.Brightness);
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
