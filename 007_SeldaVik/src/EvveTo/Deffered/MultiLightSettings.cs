/*
 * Shades a structured buffer of point lights with a tiled compute shader that writes the lit
 * result into a pooled target through its unordered access view. A single effect instance is built
 * on the first Apply and kept in a static field, so every instance shares it along with its
 * technique, variables and linked BRDF class. Each call selects the technique by Additive, binds
 * camera data, G-buffer textures and the lights, and links the brdf interface to the class
 * instance named after BRDF. It then dispatches and cleans up the compute stage.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SharpDX;
using EvveTo.PostProcessing.Lights;

namespace EvveTo.Deffered
{
    public class MultiLightSettings : BaseDefferedSetting
    {
        /// <summary>
        /// Because the field is static, the effect is built with the device of the first context
        /// that calls Apply and is reused by all instances after that.
        /// </summary>
        private static EffectInstance shader;

        public eBDRF BRDF { get; set; }

        public DX11StructuredBuffer Lights { get; set; }

        public bool Additive
        {
            get;
            set;
        }

        public MultiLightSettings()
        {
            Lights = null;
        }

        public override bool EnableForContext(RenderContext context)
        {
            return base.EnableForContext(context) && this.Lights !=null;
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        {
            var context = settings.RenderContext;
            var camera = settings.SceneGraphSettings.Camera;
            var input = settings.LastTarget;
            var albedo = settings.InitialTexture;
            var depthsrv = settings.DepthTexture;
            var normalssrv = settings.NormalsTexture;


            if (MultiLightSettings.shader == null)
            {
                var shdr = GetShader("lights.cs.PointLights_CS_Tile", null);

                MultiLightSettings.shader = new EffectInstance(context.Device, shdr);
            }

           
            if (Additive)
            {
                shader.SelectTechnique(1);
            }
            else
            {
                shader.SelectTechnique(0);
            }
            
            var rtarget = settings.RenderDevice.ResourcePool.LockRenderTarget(input.Width, input.Height, input.Format, false, 1).Element;  
         
            shader.SetByName("mCameraProj", camera.Projection);
            shader.SetByName("mCameraNearFar", new Vector4(camera.Near, camera.Far, 0, 0));
            shader.SetByName("mFramebufferDimensions", new Vector2(input.Width, input.Height));
            shader.SetByName("texnorm", normalssrv.ShaderView);
            shader.SetByName("texdepth", depthsrv.ShaderView);
            shader.SetByName("gLight", Lights.ShaderView);
            var brdfname = this.BRDF.ToString();            
            // The BRDF enum name must match a class instance variable in the effect, since it is
            // looked up by that string.
            shader.Effect.GetVariableByName("brdf").AsInterface().ClassInstance =shader.Effect.GetVariableByName(brdfname).AsClassInstance();

            shader.SetByName("gFramebuffer", rtarget.UnorderedView);
            if (Additive)
            {
                shader.SetByName("texalbedo", albedo.ShaderView);
                shader.SetByName("texcurrent", input.ShaderView);
            }
            else
            {
                shader.SetByName("texalbedo", albedo.ShaderView);
            }
            shader.ApplyPass(context, 0);

            // One group covers 16x16 pixels, and the group count is rounded up. For
            // example, a 1000x600 target gives 63x38 groups, so the right 8 columns and
            // bottom 8 rows are covered by partial tiles.
            context.Context.Dispatch((input.Width + 15) / 16, (input.Height + 15) / 16, 1);

            context.CleanUpCS();

            return rtarget;
        }
    }
}
