using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class BloomProperties
    {
        public BloomProperties()
        {
            Threshold = 0.8f;
            Intensity = 1f;
            Radius = 4f;
        }

        public float Threshold { get; set; }

        public float Intensity { get; set; }

        public float Radius { get; set; }
    }

    /// <summary>
    /// Bloom: the parts of the input brighter than Threshold are blurred over Radius pixels and added back by Intensity.
    /// </summary>
    public class Bloom : PostProcessorSimple<BloomProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Bloom"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Threshold", Properties.Threshold);
            this.Shader.SetByName("Intensity", Properties.Intensity);
            this.Shader.SetByName("Radius", Properties.Radius);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
