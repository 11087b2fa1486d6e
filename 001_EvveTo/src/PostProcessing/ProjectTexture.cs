using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class ProjectTextureProperties
    {
        public ProjectTextureProperties()
        {
            ViewProjection = Matrix.Identity;
            MaximumZ = 100f;
            OtherColor = new Color4(0f, 0f, 0f, 0f);
        }

        public Matrix ViewProjection { get; set; }

        public float MaximumZ { get; set; }

        public Color4 OtherColor { get; set; }
    }

    /// <summary>
    /// Projects ProjectedTexture onto the scene through the projector's ViewProjection: each pixel's
    /// position is rebuilt from the scene depth and the camera, and the texel it falls on is drawn
    /// over InitialTexture in place with RenderState; outside the projector, or beyond MaximumZ, it
    /// draws OtherColor.
    /// </summary>
    public class ProjectTexture : PostProcessorSimple<ProjectTextureProperties>
    {
        public ProjectTexture()
        {
            this.Properties = new ProjectTextureProperties();
        }

        public DX11Texture2D ProjectedTexture { protected get; set; }

        public CameraInterface Camera { protected get; set; }

        public DX11DepthStencil DepthTexture { protected get; set; }

        public DX11RenderTarget2D InitialTexture { protected get; set; }

        public RenderState RenderState { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "ProjectTexture"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// Draws into InitialTexture and returns it; without a projected texture it is returned as it
        /// stands.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            if (ProjectedTexture == null)
            {
                return InitialTexture;
            }

            this.Shader.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
            this.Shader.SetBySemantic("PROJECTEDTEXTURE", ProjectedTexture.ShaderView);
            this.Shader.SetByName("InverseViewProjection", Camera.InverseViewProjection);
            this.Shader.SetByName("ProjectorViewProjection", Properties.ViewProjection);
            this.Shader.SetByName("MaximumZ", Properties.MaximumZ);
            this.Shader.SetByName("OtherColor", Properties.OtherColor);
            this.Shader.SetByName("TargetSize", new Vector2(InitialTexture.Width, InitialTexture.Height));

            context.RenderTargetStack.Push(InitialTexture);
            context.RenderStateStack.Push(RenderState);
            Device.Primitives.ApplyFullTriVS(context);
            this.Bind(context);
            Device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderStateStack.Pop();
            context.RenderTargetStack.Pop();
            context.CleanUpPS();

            return InitialTexture;
        }
    }
}
