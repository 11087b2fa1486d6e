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
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Alpha", Properties.Alpha);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
