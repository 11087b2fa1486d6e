using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class EdgeProperties
    {
        public EdgeProperties()
        {
            Strength = 1f;
        }

        public float Strength { get; set; }
    }

    /// <summary>
    /// Edge detection of the input (Sobel on luma), scaled by Strength.
    /// </summary>
    public class Edge : PostProcessorSimple<EdgeProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Edge"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetByName("Strength", Properties.Strength);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
