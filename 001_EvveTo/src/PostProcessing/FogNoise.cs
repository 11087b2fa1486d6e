using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class FogNoiseProperties
    {
        public FogNoiseProperties()
        {
            Color = new Color4(0.5f, 0.5f, 0.5f, 1f);
            Density = 0.05f;
            Scale = 1f;
            Offset = Vector3.Zero;
        }

        public Color4 Color { get; set; }

        public float Density { get; set; }

        public float Scale { get; set; }

        public Vector3 Offset { get; set; }
    }

    /// <summary>
    /// Depth fog whose density is modulated by value noise in view space: Density per view unit, noise of Scale moved by Offset, blended towards Color.
    /// </summary>
    public class FogNoise : PostProcessorSimple<FogNoiseProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        [TextureImport(TextureImportAttribute.Usage.Depth)]
        public IDxTexture2D DepthTexture { protected get; set; }

        [ImportProperty]
        public ICameraObject Camera { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "FogNoise"); }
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
            this.Shader.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
            this.Shader.SetByName("NearFar", new Vector2(Camera.NearPlane, Camera.FarPlane));
            this.Shader.SetByName("Color", Properties.Color);
            this.Shader.SetByName("Density", Properties.Density);
            this.Shader.SetByName("Scale", Properties.Scale);
            this.Shader.SetByName("Offset", Properties.Offset);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
