/*
 * Renders a bokeh post effect in two GPU passes. The first pass draws a full-screen triangle that
 * writes the render target and appends sprite records to a counter buffer with one slot per pixel.
 * The second pass copies that buffer's counter into indirect draw arguments and draws that many
 * vertices into the same target, with additive blending and no depth test. DownScale halves the
 * target size. The sprite buffer goes back to the resource pool, while the returned render target
 * stays locked for the caller.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;


namespace EvveTo.PostProcessing
{
    public class BokehSpritesProperties
    {
        /// <summary>
        /// Defaults for the user-facing parameters; NameAttribute supplies their display names.
        /// </summary>
        public BokehSpritesProperties()
        {
            MinimumBlur = 1f;
            MinimumBright = 0.5f;
            ColorFallOff = 0f;
            DepthCutOff = 0f;
            DownScale = false;
            MaxRadius = 0.1f;
        }

        [NameAttribute("Min Blur")]
        public float MinimumBlur { get; set; }

        [NameAttribute("Min Bright")]
        public float MinimumBright { get; set; }

        [NameAttribute("Max Radius")]
        public float MaxRadius { get; set; }

        [NameAttribute("Color FallOff")]
        public float ColorFallOff { get; set; }

        [NameAttribute("Depth Cut")]
        public float DepthCutOff { get; set; }

        public bool DownScale { get; set; }
    }

    public class BokehSprites : PostProcessorSimple<BokehSpritesProperties>
    {
        /// <summary>
        /// Only InputTexture carries an import tag; DepthBlurTexture and BokehTexture must be set
        /// by the caller, since Process uses both without null checks.
        /// </summary>
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        public IDxTexture2D DepthBlurTexture { protected get; set; }

        public IDxTexture2D BokehTexture { protected get; set; }



        private DX11NullGeometry nullgeom;
        /// <summary>
        /// The null geometry draws without a vertex buffer, taking its vertex count from these
        /// indirect arguments.
        /// </summary>
        private DX11NullIndirectDrawer indirect;

        private RenderState state;

        private EffectShaderResourceVariable colorTextureVar;
        private EffectShaderResourceVariable depthBlurTextureVar;
        private EffectVectorVariable targetSizeVar;
        private EffectVectorVariable invTargetSizeVar;
        private EffectScalarVariable minBlurVar;
        private EffectScalarVariable minBrightVar;
        private EffectShaderResourceVariable spriteBufferVar;
        private EffectShaderResourceVariable spriteTextureVar;

        private EffectScalarVariable maxRadiusVar;
        private EffectScalarVariable colorFalloffVar;
        private EffectScalarVariable depthCutoffVar;

        private EffectPass AppendSpritesPass;
        private EffectPass RenderSpritesPass;

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("deffered.post.bokeh", "Bokeh"); }
        }

        protected override void OnLoad()
        {
            this.indirect = new DX11NullIndirectDrawer(Device);
            // Starting arguments only; Process overwrites the vertex count each frame from the
            // sprite counter.
            this.indirect.Update(Device, 1, 1);
            this.nullgeom = new DX11NullGeometry(Device, this.indirect);
            this.state = new RenderState();
            // Additive blending makes overlapping sprites add their colour.
            this.state.Blend = Device.BlendStates.Additive;
            this.state.DepthStencil = Device.DepthStencilStates.Disabled;

            colorTextureVar = this.Shader.GetVariableBySemantic("COLORTEXTURE").AsShaderResource();
            depthBlurTextureVar = this.Shader.GetVariableBySemantic("DEPTHBLURTEXTURE").AsShaderResource();
            targetSizeVar = this.Shader.GetVariableBySemantic("TARGETSIZE").AsVector();
            invTargetSizeVar = this.Shader.GetVariableBySemantic("INVTARGETSIZE").AsVector();
            minBlurVar = this.Shader.GetVariableBySemantic("MINBLUR").AsScalar();
            minBrightVar = this.Shader.GetVariableBySemantic("MINBRIGTHNESS").AsScalar();

            spriteBufferVar = this.Shader.GetVariableBySemantic("SPRITEBUFFER").AsShaderResource();
            spriteTextureVar = this.Shader.GetVariableBySemantic("SPRITETEXTURE").AsShaderResource();

            maxRadiusVar = this.Shader.GetVariableBySemantic("MAXRADIUS").AsScalar();
            colorFalloffVar = this.Shader.GetVariableBySemantic("COLORFALLOFF").AsScalar();
            depthCutoffVar = this.Shader.GetVariableBySemantic("DEPTHCUTOFF").AsScalar();

            this.AppendSpritesPass = this.Shader.Effect.GetTechniqueByName("AppendSprites").GetPassByIndex(0);
            this.RenderSpritesPass = this.Shader.Effect.GetTechniqueByName("RenderSprites").GetPassByIndex(0);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (this.indirect != null)
            {
                this.indirect.Dispose();
                this.indirect = null;
            }
        }

        /// <summary>
        /// Eight null views, one for each Direct3D 11 render target slot, are used to unbind all
        /// targets after the append pass.
        /// </summary>
        SharpDX.Direct3D11.RenderTargetView[] zero = new SharpDX.Direct3D11.RenderTargetView[8];
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            context.ClearShaderStages();
            this.Device.Primitives.ApplyFullTriVS(context);

            int width = this.InputTexture.Width;
            int height = this.InputTexture.Height;

            // Integer halving, so a 1921 by 1081 input becomes a 960 by 540 target.
            width = Properties.DownScale ? width / 2 : width;
            height = Properties.DownScale ? height / 2 : height;

            // Records are 28 bytes and capacity is one per target pixel, so a 960 by 540 target
            // gives 518400 slots.
            DX11StructuredBuffer spriteBuffer = Device.ResourcePool.LockStructuredBuffer(28, width * height, eDxBufferMode.Counter).Element;
            DX11RenderTarget2D rt = Device.ResourcePool.LockRenderTarget(width, height, this.InputTexture.Format, false).Element;

            var inuav = new UnorderedAccessView[] { spriteBuffer.UnorderedView };

            colorTextureVar.SetResource(InputTexture.ShaderView);
            depthBlurTextureVar.SetResource(this.DepthBlurTexture.ShaderView);

            targetSizeVar.Set(new Vector2(width, height));
            invTargetSizeVar.Set(new Vector2(1f / width, 1f / height));

            minBlurVar.Set(this.Properties.MinimumBlur);
            minBrightVar.Set(this.Properties.MinimumBright);

            AppendSpritesPass.Apply(context.Context);

            // The target goes in slot 0 and the sprite UAV in slot 1 with an initial count of 0,
            // which empties the append buffer each frame.
            context.Context.OutputMerger.SetTargets(rt.RenderView, 1, inuav, new int[] { 0 });

            Device.Primitives.FullScreenTriangle.Draw(context);

            // Unbinding the UAV here lets the same sprite buffer be bound as a shader resource in
            // the next pass, because Direct3D 11 will not bind a resource for both uses at once.
            context.Context.OutputMerger.SetTargets((DepthStencilView)null, zero);

            context.RenderTargetStack.Apply();
            context.CleanUpPS();

            context.ClearShaderStages();

            // Pushing rt makes the sprites blend over the first pass's output.
            context.RenderTargetStack.Push(rt);

            // The vertex count becomes the number of sprites appended, copied on the GPU with no
            // readback.
            indirect.IndirectArgs.CopyVertexCount(context.Context, spriteBuffer.UnorderedView);
            nullgeom.Bind(context);

            context.RenderStateStack.Push(state);

            colorTextureVar.SetResource(InputTexture.ShaderView);
            depthBlurTextureVar.SetResource(DepthBlurTexture.ShaderView);

            spriteBufferVar.SetResource(spriteBuffer.ShaderView);
            spriteTextureVar.SetResource(this.BokehTexture.ShaderView);

            targetSizeVar.Set(new Vector2(width, height));
            invTargetSizeVar.Set(new Vector2(1f / width, 1f / height));

            // Scaled by 100 before reaching the shader, so the default 0.1 becomes 10.
            this.maxRadiusVar.Set(Properties.MaxRadius * 100);
            this.colorFalloffVar.Set(Properties.ColorFallOff);
            this.depthCutoffVar.Set(Properties.DepthCutOff);

            RenderSpritesPass.Apply(context.Context);
            nullgeom.Draw(context);
            context.RenderTargetStack.Pop();
            context.ClearShaderStages();
            context.CleanUpPS();

            // Only the sprite buffer is released here; rt is returned still locked.
            Device.ResourcePool.Unlock(spriteBuffer);
            context.RenderStateStack.Pop();


            return rt;
        }
    }
}
