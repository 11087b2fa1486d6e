/*
 * Two passes that turn the scene stencil into a color image by drawing a full screen triangle that
 * samples the stencil view. Both build seven shader variants on first use, keyed by PALETTE_INDEX
 * and kept in a static list shared by all instances of that class, then pick one by Index modulo
 * the variant count. StencilColorModSettings also passes a Mod value to its shader, while
 * StencilColorSettings passes only Shift. Both render into a new RGBA8 target sized to the
 * depth-stencil.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using System;
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace EvveTo.Deffered
{
    public class StencilColorModSettings : BaseDefferedSetting
    {
        /// <summary>
        /// Static, and built with the device of the first context that calls Apply; it is separate
        /// from the list in StencilColorSettings.
        /// </summary>
        private static List<EffectInstance> shaders;
        public int Index { get; set;}

        public int Mod { get; set; }

        public int Shift { get; set; }

        public StencilColorModSettings()
        {
           
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        {
            var context = settings.RenderContext;
            DX11DepthStencil depthStencil = settings.DepthTexture;

            if (shaders == null)
            {
                shaders = new List<EffectInstance>();
                for (int i = 0; i < 7; i++)
                {
                    var defines = new[]{
                     new  ShaderMacro("PALETTE_INDEX",i.ToString())};

                    var shdr = GetShader("stencil.StencilColorMod", defines);

                    shaders.Add(new EffectInstance(context.Device, shdr));
                }
            }

            // Index wraps over the seven variants, so Index 9 selects variant 2. Index must not be
            // negative, since the C# remainder keeps the sign of Index.
            var shader = shaders[Index % shaders.Count];

            
             // The target size comes from the depth-stencil rather than the last pass, and its
             // format is fixed to RGBA8 whatever the input format is.
             var render_target = settings.RenderDevice.ResourcePool.LockRenderTarget(depthStencil.Width, depthStencil.Height, Format.R8G8B8A8_UNorm, false, 1).Element;
            

            context.RenderTargetStack.Push(render_target);

            //prepare full screen triangle
            settings.RenderDevice.Primitives.ApplyFullTriVS(context);

            shader.SetBySemantic("INPUTTEXTURE", depthStencil.Stencil.ShaderView);
            // Shift and Mod are sent as integers under the names Shift and ModValue, which must
            // match the shader variables.
            shader.SetByName("Shift", Shift);
            shader.SetByName("ModValue", Mod);


            shader.ApplyPass(context, 0);

            settings.RenderDevice.Primitives.FullScreenTriangle.Draw(context);

            context.RenderTargetStack.Pop();

            return render_target;
        }
    }

    public class StencilColorSettings : BaseDefferedSetting
    {
        private static List<EffectInstance> shaders;
        public int Index { get; set; }

        public int Shift { get; set; }

        public StencilColorSettings()
        {
        }

        public override DX11RenderTarget2D Apply(SeldaVik.DX11.SceneGraph.PostProcessorSettings settings)
        {
            var context = settings.RenderContext;
            DX11DepthStencil depthStencil = settings.DepthTexture;

            if (shaders == null)
            {
                shaders = new List<EffectInstance>();
                for (int i = 0; i < 7; i++)
                {
                    var defines = new[]{
                     new  ShaderMacro("PALETTE_INDEX",i.ToString())};

                    var shdr = GetShader("stencil.StencilColor", defines);

                    shaders.Add(new EffectInstance(context.Device, shdr));
                }
            }

            // Same wrap rule as the modulo variant: Index 9 selects variant 2, and Index must not
            // be negative.
            var shader = shaders[Index % shaders.Count];

            
             var render_target = settings.RenderDevice.ResourcePool.LockRenderTarget(depthStencil.Width, depthStencil.Height, Format.R8G8B8A8_UNorm, false, 1).Element;
            

            context.RenderTargetStack.Push(render_target);

            //prepare full screen triangle
            settings.RenderDevice.Primitives.ApplyFullTriVS(context);

            shader.SetBySemantic("INPUTTEXTURE", depthStencil.Stencil.ShaderView);
            shader.SetByName("Shift", Shift);


            shader.ApplyPass(context, 0);

            settings.RenderDevice.Primitives.FullScreenTriangle.Draw(context);

            context.RenderTargetStack.Pop();

            return render_target;
        }
    }
}
