/*
 * Applies linear fog that blends the input towards a colour by view distance. Process gives the
 * effect the depth texture, the camera's near and far planes and the fog settings. DrawFullScreen
 * then draws into a pooled target that the caller unlocks. InputTexture, DepthTexture and Camera
 * are all read, so each must be set before Process.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class FogProperties
    {
        public FogProperties()
        {
            Color = new Color4(0.5f, 0.5f, 0.5f, 1f);
            // By default, the fog starts at a view distance of 1 and ends at 50.
            Start = 1f;
            End = 50f;
        }

        public Color4 Color { get; set; }

        public float Start { get; set; }

        public float End { get; set; }
    }

    /// <summary>
    /// Linear depth fog: blends the input towards Color between the Start and End view distances.
    /// </summary>
    public class SimpleFog : PostProcessorSimple<FogProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        [TextureImport(TextureImportAttribute.Usage.Depth)]
        public IDxTexture2D DepthTexture { protected get; set; }

        [ImportProperty]
        public ICameraObject Camera { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "SimpleFog"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            // The depth texture is bound by semantic; the scalar settings are bound by name.
            this.Shader.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
            // Both planes go in one Vector2: x is the near plane and y is the far plane.
            this.Shader.SetByName("NearFar", new Vector2(Camera.NearPlane, Camera.FarPlane));
            this.Shader.SetByName("Color", Properties.Color);
            this.Shader.SetByName("Start", Properties.Start);
            this.Shader.SetByName("End", Properties.End);
            // All effect variables are set above before this call, since the pass is applied
            // inside it.
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
