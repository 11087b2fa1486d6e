/*
 * Applies one directional light to the deferred G-buffer by drawing a full screen triangle into a
 * fresh pooled target. On the first Apply it builds five variants of the directional light shader,
 * one per LIGHT_TYPE value, and creates the render state. Later calls pick a variant by BRDF, and
 * the result is returned as a new target rather than written into the input.
 */
using System.Collections.Generic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using EvveTo.PostProcessing.Lights;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Graphics.Lights;

namespace EvveTo.Deffered
{
    public   class DirectionalSettings : BaseDefferedSetting
    {
        private RenderState state;


        public eBDRF BRDF
        {
            get;
            set;
        }

        public DirectionalLight Light
        {
            get;
            set;
        }

        public bool InvertVDir
        {
            get;
            set;
        }

        /// <summary>
        /// Null until the first Apply; index i holds the variant built with LIGHT_TYPE i.
        /// </summary>
        private List<EffectInstance> shaders = null;

        public DirectionalSettings()
        {
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        {
            var context = settings.RenderContext;
            var camera =  settings.SceneGraphSettings.Camera;
            var input = settings.LastTarget;
            var albedo = settings.InitialTexture;
            var depthsrv = settings.DepthTexture;
            var normalssrv = settings.NormalsTexture;


            if (this.shaders == null)
            {
                shaders = new List<EffectInstance>();

                ShaderMacro[] defines = new ShaderMacro[2]{
                     new ShaderMacro("USE_INTERFACE","0"),
                     new  ShaderMacro("LIGHT_TYPE","0")};

                for (int i = 0; i < 5; i++)
                {                 
                    defines[1] = new ShaderMacro("LIGHT_TYPE", i.ToString());
                    var shdr = GetShader("lights.ps.Directional", defines);
                    var ei = new EffectInstance(context.Device, shdr);
                    shaders.Add(ei);
                } 
                state = new RenderState();
            }

            // The BRDF value is used directly as the list index, so its numeric value must be 0 to
            // 4; for example a BRDF of 2 uses the LIGHT_TYPE 2 variant.
            var shader = shaders[(int)BRDF];
            // The target matches the width, height and format of the previous pass and is cleared
            // to transparent black, so pixels the light does not write stay zero.
            var rtarget = settings.RenderDevice.ResourcePool.LockRenderTarget(input.Width,input.Height, input.Format, false, 1).Element;
            rtarget.Clear(context, new SharpDX.Color4(0, 0, 0, 0));
            context.ClearShaderStages();

            
            // With a stencil, the depth-stencil is bound beside the new target so the StencilLess
            // state can limit shading by stencil; without one, depth testing is turned off. The
            // single state object is rewritten on every call, so it always carries the setting
            // chosen by the last call.
            if (settings.SceneGraphSettings.HasStencil)
            {
                 context.RenderTargetStack.Push(settings.DepthTexture,true, rtarget);
                 state.DepthStencil = settings.RenderDevice.DepthStencilStates.StencilLess;
            }
            else
            {
                context.RenderTargetStack.Push(rtarget);
                 state.DepthStencil = settings.RenderDevice.DepthStencilStates.Disabled;
            }
           
            context.RenderStateStack.Push(state);

            //prepare full screen triangle
            settings.RenderDevice.Primitives.ApplyFullTriVS(context);

            shader.SetBySemantic("SCENEINVERSEVIEW", Matrix.Invert(settings.SceneGraphSettings.Camera.View));
            shader.SetBySemantic("SCENEPROJECTION", settings.SceneGraphSettings.Camera.Projection);
            shader.SetBySemantic("NORMALSTEXTURE", normalssrv.ShaderView);
            shader.SetBySemantic("DEPTHTEXTURE", depthsrv.ShaderView);
            shader.SetBySemantic("ALBEDOTEXTURE", albedo.ShaderView);
            shader.SetBySemantic("LIGHTDIR", Light.Direction);
            shader.SetBySemantic("LIGHTCOLOR", Light.Color);
            shader.SetBySemantic("INVVDIR", this.InvertVDir);
            
            shader.ApplyPass(context, 0);
            settings.RenderDevice.Primitives.FullScreenTriangle.Draw(context);

            context.RenderStateStack.Pop();
            context.RenderTargetStack.Pop();

            return rtarget;
        }
    }
}
