using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class ToneMapSimpleProperties
    {
        public ToneMapSimpleProperties()
        {
            Exposure = 1f;
            Gamma = 2.2f;
        }

        public float Exposure { get; set; }

        public float Gamma { get; set; }
    }

    /// <summary>
    /// Maps high dynamic range colour to display range (Reinhard on the exposed colour, then gamma).
    /// </summary>
    public class ToneMapSimple : PostProcessorSimple<ToneMapSimpleProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "ToneMapSimple"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Exposure", Properties.Exposure);
            this.Shader.SetByName("Gamma", Properties.Gamma);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
