using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class FxaaProperties
    {
        public FxaaProperties()
        {
            Subpixel = 0.75f;
            EdgeThreshold = 0.166f;
        }

        public float Subpixel { get; set; }

        [Name("Edge Threshold")]
        public float EdgeThreshold { get; set; }
    }

    /// <summary>
    /// Fast approximate anti-aliasing: blends across luma edges stronger than EdgeThreshold, by Subpixel.
    /// </summary>
    public class Fxaa : PostProcessorSimple<FxaaProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Fxaa"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("InvTargetSize", new Vector2(1f / InputTexture.Width, 1f / InputTexture.Height));
            this.Shader.SetByName("Subpixel", Properties.Subpixel);
            this.Shader.SetByName("EdgeThreshold", Properties.EdgeThreshold);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
