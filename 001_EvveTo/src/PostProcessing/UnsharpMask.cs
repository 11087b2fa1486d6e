using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class UnsharpMaskProperties
    {
        public UnsharpMaskProperties()
        {
            Radius = 1f;
            Amount = 1f;
        }

        public float Radius { get; set; }

        public float Amount { get; set; }
    }

    /// <summary>
    /// Sharpens the input: adds Amount times the difference between the input and its box blur of Radius pixels.
    /// </summary>
    public class UnsharpMask : PostProcessorSimple<UnsharpMaskProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "UnsharpMask"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Radius", Properties.Radius);
            this.Shader.SetByName("Amount", Properties.Amount);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
