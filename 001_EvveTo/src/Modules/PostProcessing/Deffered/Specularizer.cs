/*
 * Computes point-light lighting over a deferred G-buffer as a compute pass. OnLoad creates a
 * 1024-element dynamic light buffer and two shader variants, plain and accumulating, each with its
 * own cache of effect variables. Process copies the Point list into the buffer and picks a variant
 * and its cache from Properties.Accumulate. It then binds albedo, normals, depth and camera values
 * into that cache, writes into a pooled render target of the albedo's size and format, and returns
 * that target. The textures and Camera must be set before Process is called.
 */
using EvveTo.Modules.PostProcessing.Deffered;
using EvveTo.PostProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Graphics.Lights;
using FeralTic.DX11.Geometry;
using SharpDX.Direct3D;

namespace EvveTo.Modules.PostProcessing.Deffered
{
    /// <summary>
    /// This is the only switch. When true, Process uses the accumulating shader and binds
    /// CurrentTexture to its accumulation input.
    /// </summary>
    public struct SpecularizerSettings
    {
        public bool Accumulate { get; set; }
    }
}
namespace EvveTo.Modules.PostProcessing.Deffered
{
    public class Specularizer : PostProcessorBase<SpecularizerSettings>
    {
        EffectInstance pointshader;
        EffectInstance pointshaderAccum;

        /// <summary>
        /// Each shader variant has its own set of variable handles. currentShaderVariableCache
        /// points to the set Process chose, and ApplyTextures and PrepareCS write through it, so it
        /// must be assigned before either of them runs.
        /// </summary>
        EffectVariableCache pointShaderVariables;
        EffectVariableCache pointShaderAccumVariables;
        EffectVariableCache currentShaderVariableCache;

        public IDxTexture2D AlbedoTexture { private get; set; }
        public IDxTexture2D NormalsTexture { private get; set; }
        public DX11DepthStencil DepthTexture { private get; set; }
        public IDxTexture2D CurrentTexture { private get; set; }
        /// <summary>
        /// These are the lights for the next Process call. An empty list makes Process skip all
        /// work and return null.
        /// </summary>
        public List<PointLight> Point { get; set; }
        public ICameraObject Camera { private get; set; }

        DX11StructuredBuffer pointlightbuffer;
        /// <summary>
        /// The GPU buffer and the lightArray staging array both hold 1024 lights, so Point has to
        /// fit within that count.
        /// </summary>
        protected override void OnLoad()
        {
            Point = new List<PointLight>();
            pointlightbuffer = DX11StructuredBuffer.CreateDynamic<PointLight>(Device, 1024);
            PrepareComputeShaders();
        }

        public override DX11RenderTarget2D Process(FeralTic.DX11.RenderContext context)
        {
            DeviceContext imContext;
            imContext = context.Context;

            Matrix projection = Camera.Projection;

            DX11RenderTarget2D result = null;
            // With no lights, nothing is bound or dispatched and the method returns null instead
            // of a target.
            if (Point.Count > 0)
            {

                // The lights are copied into the fixed staging array because WriteData takes an
                // array plus the count of leading elements to upload.
                for (int i = 0; i < Point.Count; i++)
                {
                    lightArray[i] = Point[i];
                }
                pointlightbuffer.WriteData<PointLight>(context, lightArray, Point.Count);
                EffectInstance shader = this.Properties.Accumulate ? pointshaderAccum : pointshader;
                currentShaderVariableCache = this.Properties.Accumulate ? pointShaderAccumVariables : pointShaderVariables;
                // The target matches the albedo texture's width, height and format, and the shader
                // writes to it through its unordered view.
                DX11RenderTarget2D target = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height, AlbedoTexture.Format).Element;

                ApplyTextures();//Pick the resources for processing

                if (this.Properties.Accumulate)
                {
                    currentShaderVariableCache.AcculumationTexture.SetResource(CurrentTexture.ShaderView);
                }

                PrepareCS(Point.Count);//do not bind buffers here
                currentShaderVariableCache.PointLightBuffer.SetResource(pointlightbuffer.ShaderView);
                currentShaderVariableCache.OutputTexture.Set(target.UnorderedView);
                // Pass.Apply commits every variable set above to the context, so it has to come
                // after all the Set calls and before Dispatch.
                currentShaderVariableCache.Pass.Apply(context.Context);
                // The dispatch rounds up to whole 16x16 tiles. A 1920x1080 target gives 1935/16 =
                // 120 by 1095/16 = 68 groups, which cover 1920 by 1088 pixels.
                context.Context.Dispatch((AlbedoTexture.Width + 15) / 16, (AlbedoTexture.Height + 15) / 16, 1);
                context.CleanUpCS();

                result = target;
            }

            context.CleanUpCS();
            return result;
        }

        /// <summary>
        /// Releases the light buffer and both shader instances, setting each to null so that a
        /// repeated call skips them.
        /// </summary>
        public override void Dispose()
        {
            if (pointlightbuffer != null) { pointlightbuffer.Dispose(); pointlightbuffer = null; }

            if (pointshader != null) { pointshader.Dispose(); pointshader = null; }
            if (pointshaderAccum != null) { pointshaderAccum.Dispose(); pointshaderAccum = null; }
        }

        /// <summary>
        /// Builds two instances of the same compute entry point that differ only in
        /// LIGHT_ACCUMULATE (0 or 1). The same element is reused, with its macro array replaced
        /// before the second lookup.
        /// </summary>
        private void PrepareComputeShaders()
        {

            ShaderElement element = new ShaderElement("deffered.post.specular", "CS_Lights_Tile");
            List<ShaderMacro> macros = new List<ShaderMacro>();
            macros.Add(new ShaderMacro("LIGHT_TYPE", "1"));
            macros.Add(new ShaderMacro("ENABLE_SHADOWS", "0"));
            macros.Add(new ShaderMacro("LIGHTCOUNT_MODE", "1"));
            macros.Add(new ShaderMacro("LIGHT_ACCUMULATE", "0"));

            element.Macros = macros.ToArray();

            this.pointshader = ShaderManager.GetInstance(this.Device, element);
            this.pointShaderVariables = new EffectVariableCache(this.pointshader);


            macros.Clear();
            macros.Add(new ShaderMacro("LIGHT_TYPE", "1"));
            macros.Add(new ShaderMacro("ENABLE_SHADOWS", "0"));
            macros.Add(new ShaderMacro("LIGHTCOUNT_MODE", "1"));
            macros.Add(new ShaderMacro("LIGHT_ACCUMULATE", "1"));

            element.Macros = macros.ToArray();

            this.pointshaderAccum = ShaderManager.GetInstance(this.Device, element);
            this.pointShaderAccumVariables = new EffectVariableCache(this.pointshaderAccum);

        }

        /// <summary>
        /// Looks up each effect variable once, by semantic or by name, so Process only has to set
        /// values each frame. There is one instance per shader variant because the handles belong
        /// to their own effect.
        /// </summary>
        private class EffectVariableCache
        {
            public EffectShaderResourceVariable AcculumationTexture;
            public EffectScalarVariable LightCount;
            public EffectVectorVariable TargetSizeVariable;
            public EffectMatrixVariable Projection;
            public EffectVectorVariable CameraNearFar;

            public EffectShaderResourceVariable PointLightBuffer;
            public EffectShaderResourceVariable AlbedoTexture;
            public EffectShaderResourceVariable NormalsTexture;
            public EffectShaderResourceVariable DepthTexture;
            public EffectUnorderedAccessViewVariable OutputTexture;
            public EffectPass Pass;

            public EffectVariableCache(EffectInstance effect)
            {
                this.AcculumationTexture = effect.GetVariableBySemantic("ACCUMULATIONTEXTURE").AsShaderResource();
                this.LightCount = effect.GetVariableBySemantic("LIGHTCOUNT").AsScalar();
                this.TargetSizeVariable = effect.GetVariableBySemantic("TARGETSIZE").AsVector();
                this.Projection = effect.GetVariableByName("tP").AsMatrix();
                this.CameraNearFar = effect.GetVariableByName("mCameraNearFar").AsVector();

                PointLightBuffer = effect.GetVariableBySemantic("POINTLIGHTBUFFER").AsShaderResource();
                AlbedoTexture = effect.GetVariableBySemantic("ALBEDOTEXTURE").AsShaderResource();
                NormalsTexture = effect.GetVariableBySemantic("NORMALSTEXTURE").AsShaderResource();
                DepthTexture = effect.GetVariableBySemantic("DEPTHTEXTURE").AsShaderResource();
                OutputTexture = effect.GetVariableBySemantic("BACKBUFFER").AsUnorderedAccessView();
                Pass = effect.GetPass(0);
            }

        }

        /// <summary>
        /// Binds the three G-buffer inputs into whichever cache is currently selected.
        /// </summary>
        private void ApplyTextures()
        {
            currentShaderVariableCache.AlbedoTexture.SetResource(AlbedoTexture.ShaderView);
            currentShaderVariableCache.NormalsTexture.SetResource(NormalsTexture.ShaderView);
            currentShaderVariableCache.DepthTexture.SetResource(DepthTexture.ShaderView);
        }

        private void PrepareCS(int lightcount)
        {
            currentShaderVariableCache.LightCount.Set(lightcount);
            // The target size comes from the albedo texture, which also sizes the output target
            // and the dispatch grid. The near/far vector carries 0 and 1 in its last two
            // components.
            currentShaderVariableCache.TargetSizeVariable.Set(new Vector2(AlbedoTexture.Width, AlbedoTexture.Height));
            currentShaderVariableCache.Projection.SetMatrix(Camera.Projection);
            currentShaderVariableCache.CameraNearFar.Set(new Vector4(this.Camera.NearPlane, this.Camera.FarPlane, 0, 1));
        }

        private PointLight[] lightArray = new PointLight[1024];
    }
}
