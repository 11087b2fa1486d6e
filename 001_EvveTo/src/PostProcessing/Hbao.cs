using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class HbaoProperties
    {
        public HbaoProperties()
        {
            Radius = 0.5f;
            Intensity = 1f;
        }

        public float Radius { get; set; }

        public float Intensity { get; set; }
    }

    /// <summary>
    /// Ambient occlusion from the depth buffer (horizon based): the input is darkened where neighbouring depths occlude, by Intensity within Radius.
    /// </summary>
    public class Hbao : PostProcessorSimple<HbaoProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        [TextureImport(TextureImportAttribute.Usage.Depth)]
        public IDxTexture2D DepthTexture { protected get; set; }

        [ImportProperty]
        public ICameraObject Camera { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Hbao"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            this.Shader.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
            this.Shader.SetByName("NearFar", new Vector2(Camera.NearPlane, Camera.FarPlane));
            this.Shader.SetByName("Radius", Properties.Radius);
            this.Shader.SetByName("Intensity", Properties.Intensity);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
