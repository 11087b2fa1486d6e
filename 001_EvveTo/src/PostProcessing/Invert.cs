using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class InvertProperties
    {
        public InvertProperties()
        {
            Amount = 1f;
        }

        public float Amount { get; set; }
    }

    /// <summary>
    /// Inverts the colour of the input, blended in by Amount; alpha is kept.
    /// </summary>
    public class Invert : PostProcessorSimple<InvertProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Invert"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Amount", Properties.Amount);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
