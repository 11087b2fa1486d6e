/*
 * Shades many lights from a structured buffer in one draw call, using a geometry shader technique
 * with no vertex data. On the first Apply it builds five variants of the quad light shader keyed
 * by LIGHT_TYPE, plus a null geometry. Each call then selects the variant by BRDF and the
 * technique by Additive, binds the G-buffer textures and the light buffer, and draws one vertex
 * per light into a fresh target with additive blending. The pass is enabled only once Lights is
 * set.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX;
using EvveTo.PostProcessing.Lights;

namespace EvveTo.Deffered
{
    public class MultiLightGSSettings : BaseDefferedSetting
    {
        /// <summary>
        /// Created on the first Apply together with the shaders, and bound in place of a vertex
        /// buffer.
        /// </summary>
        private DX11NullGeometry nullgeom;
        public eBDRF BRDF { get; set; }

        public DX11StructuredBuffer Lights { get; set; }

        public bool Additive
        {
            get;
            set;
        }

        private List<EffectInstance> shaders = null;

        public MultiLightGSSettings()
        {
            Lights = null;
        }

        public override bool EnableForContext(RenderContext context)
        {
            return base.EnableForContext(context) && this.Lights != null;
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        {
            var rdevice = settings.RenderDevice;
            var rcontext = settings.RenderContext;
            var camera = settings.SceneGraphSettings.Camera;
            var input = settings.LastTarget;
            var albedo = settings.InitialTexture;
            var depthsrv = settings.DepthTexture;
            var normalssrv = settings.NormalsTexture;

            if (shaders == null)
            {
                shaders = new List<EffectInstance>();

                ShaderMacro[] defines = new ShaderMacro[2]{
                     new ShaderMacro("USE_INTERFACE","0"),
                     new  ShaderMacro("LIGHT_TYPE","0")};
                for (int i = 0; i < 5; i++)
                {
                    defines[1] = new ShaderMacro("LIGHT_TYPE", i.ToString());
                    var shdr = GetShader("lights.gs.Light_GSQuad", defines);
                    var ei = new EffectInstance(rdevice, shdr);
                    shaders.Add(ei);
                }
                nullgeom = new DX11NullGeometry(rdevice);
            }
            // BRDF is cast straight to the index, so only values 0 to 4 reach a built variant.
            var shader = shaders[(int)BRDF];

            if (Additive)
            {
                // Technique 1 also reads the previous pass result through texcurrent, which is
                // bound further down.
                shader.SelectTechnique(1);
            }
            else
            {
                shader.SelectTechnique(0);
            }

            var rtarget = rdevice.ResourcePool.LockRenderTarget(input.Width, input.Height, input.Format, false, 1).Element;
            rtarget.Clear(rcontext, new SharpDX.Color4(0, 0, 0, 0));

            rcontext.RenderTargetStack.Push(rtarget);
            rcontext.ClearShaderStages();


            nullgeom.Bind(rcontext, null);

            //bind a full screen quad per light
            RenderState state = new RenderState();

                // Additive blending is set whichever technique is chosen, so overlapping light
                // contributions sum in the cleared target.
                state.Blend = rdevice.BlendStates.Additive;
                state.DepthStencil = rdevice.DepthStencilStates.Disabled;

            rcontext.RenderStateStack.Push(state);
            
            shader.SetByName("mCameraProj", camera.Projection);
            // Only x and y carry the near and far planes; z and w are zero.
            shader.SetByName("mCameraNearFar", new Vector4(camera.Near, camera.Far, 0, 0));
            shader.SetBySemantic("NORMALSTEXTURE", normalssrv.ShaderView);

            shader.SetBySemantic("DEPTHTEXTURE", depthsrv.ShaderView);
            shader.SetBySemantic("LIGHTBUFFER", Lights.ShaderView);
            if (Additive)
            {
                shader.SetByName("texalbedo", albedo.ShaderView);
                shader.SetByName("texcurrent", input.ShaderView);
            }
            else
            {
              
                shader.SetBySemantic("ALBEDOTEXTURE", albedo.ShaderView);
            
            }
            shader.ApplyPass(rcontext, 0);
            // One vertex is drawn per buffer element with no vertex data, so a buffer of 32 lights
            // issues 32 vertices for the shader stages to expand.
            rcontext.Context.Draw(Lights.ElementCount, 0);

            rcontext.RenderStateStack.Pop();
           
            rcontext.RenderTargetStack.Pop();

            return rtarget;
        }
    }
}
