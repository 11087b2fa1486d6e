/*
 * Exposes a compiled blob that must split into exactly two pixel shaders as a unit in an
 * effect-layer chain. The constructor creates the Enabled, Parents and Mask Properties pins and an
 * Output pin whose value is the Call method. It then splits the bytecode, reflects the first
 * shader's inputs and builds both pixel shaders. Call lets the parent delegates run first, then
 * registers this unit if it is enabled. Apply takes a processor context and an input texture. It
 * binds the reflected inputs, chooses the masked or unmasked shader and schedules those inputs to
 * be detached once processing ends.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using SharpDX.D3DCompiler;
using R = SharpDX.Direct3D11;
using SeldaVik.Core.D3DCompiler.Reflection;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class EffectUnitRenderer : IRenderHost, IDisposable, IEffectUnit
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        FullScreenTriangleShaders triShaders;
        readonly IRootNodeContainer container;
        PixelShaderResource[] pixelShaders;

        /// <summary>
        /// Fixed settings reported through Descriptor: no clear colour, input bound at slot 0, no
        /// custom output format and no mip chain. Nothing in this class changes them after
        /// construction.
        /// </summary>
        EffectUnitDescriptor descriptor = new EffectUnitDescriptor()
        {
            ClearColor = null,
            ContextOnlyOperation = false,
            InputTextureSlot = 0,
            OutputCustomFormat = false,
            RequiresMipChain = false,
        };

        public EffectUnitDescriptor Descriptor => descriptor;

        IDataSink<bool> enabled;
        IDataSink<EffectUnitMaskProperties> maskProperties;
        IDataSink<Spread<EffectLayerDelegate>> parents;
        IDataSource<EffectLayerDelegate> output;

        ShaderInputReflector inputReflector;

        public EffectUnitRenderer(
             Direct3D11GraphicsDevice graphicsDevice,
            IRootNodeContainer container, 
            byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;

            //
            // Create input pins
            // 
            this.enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            this.parents = container.CreateDataSink<Spread<EffectLayerDelegate>>(new PropertyMetadata("Parents", 0));
            this.maskProperties = container.CreateDataSink(
                new PropertyMetadata("Mask Properties", 0), 
                new EffectUnitMaskProperties());


            //
            // Create output
            // 
            this.output = container.CreateDataSource<EffectLayerDelegate>(new PropertyMetadata("Output", 0));
            // The output pin carries the Call method itself as an EffectLayerDelegate, so a
            // downstream node drives this unit by invoking that delegate with its layer context.
            this.output.Value = Call;

            triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();

            var splittedShaders = MultiPartShaderReader.Split(shaderByteCode);

            // Index 0 is the shader used when no mask applies, and index 1 is used when a local or
            // texture mask does. Any count other than two throws before either pixel shader is
            // created.
            if (splittedShaders.Count != 2)
            {
                throw new ArgumentOutOfRangeException("we should have 2 pixel shaders");
            }

            // Reflection reads only the first shader, so the pins and bindings that inputReflector
            // creates come from index 0 and are applied whichever variant runs.
            var parts = ShaderReflectionBuilder.ReflectShader(new ShaderReflection(splittedShaders[0]));
            inputReflector = new ShaderInputReflector(
                graphicsDevice,
                container,
                new EffectUnitReflectionPredicate(),
                parts, 
                ResourceBindingStageFlags.Pixel);

            pixelShaders = new PixelShaderResource[splittedShaders.Count];
            pixelShaders[0] = this.graphicsDevice.ResourceFactory.CreatePixelShader(
                new ShaderByteCode(ShaderByteCodeType.PixelShader, splittedShaders[0]));

            pixelShaders[1] = this.graphicsDevice.ResourceFactory.CreatePixelShader(
              new ShaderByteCode(ShaderByteCodeType.PixelShader, splittedShaders[1]));
        }

        /// <summary>
        /// Releases the reflector and both pixel shaders, and hands the full-screen triangle
        /// shaders back to the factory that created them.
        /// </summary>
        public void Dispose()
        {
            this.inputReflector.Dispose();
            Utilities.SafeDisposeAll(this.pixelShaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(triShaders);
        }

        /// <summary>
        /// Parents are applied before the enabled check, so upstream units still get to register
        /// even when this one is disabled. A null Parents spread is skipped.
        /// </summary>
        public void Call(IEffectLayerContext context)
        {
            if (this.parents.Value != null)
            {
                this.parents.Value.ApplyAll(context);
            }

            if (this.enabled.Value)
            {
                context.Register(this);
            }

        }

        public void Apply(
            IEffectProcessorContext process,
            Texture2dReadView input)
        {
            // A null mask value falls back to EffectUnitMaskProperties.Default, so the branches
            // below always have settings to read.
            var maskProperties = this.maskProperties.Value == null ? 
                EffectUnitMaskProperties.Default : 
                this.maskProperties.Value;

            //
            // Get live context
            // 
            var graphicsContext = graphicsDevice.GraphicsContext;

            //
            // Apply input reflector properties
            // 
            this.inputReflector.Apply(graphicsContext);

            // Both mask cases select pixelShaders[1]. A local mask is first handed to the
            // processor as a custom mask, while the texture-mask case needs both a non-null
            // process.MaskTexture and UseMask. Every other case runs the unmasked pixelShaders[0].
            if (maskProperties.UseLocalMask == true)
            {
                process.ApplyCustomMask(maskProperties.LocalMask);
                //
                // Apply shader state
                //
                var PS = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[1]);
                graphicsContext.SetPipelineState(PS);

            }
            else if (process.MaskTexture != null && maskProperties.UseMask == true)
            {
                //
                // Apply shader state
                //
                var PS = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[1]);
                graphicsContext.SetPipelineState(PS);
            }
            else
            {
                //
                // Apply shader state
                //
                var PS = PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[0]);
                graphicsContext.SetPipelineState(PS);

            }

            //
            // Detach input reflector once processing is done
            // 
            process.AppendCustomCleanTask(() => {

                // Detaching is deferred to a clean task so the reflected resources stay bound
                // until the processor has finished with this unit. The captured graphics context
                // is the same one they were applied to.
                this.inputReflector.Detach(graphicsContext);

            });


        }

        /// <summary>
        /// Does nothing; all GPU work for this unit happens in the Apply overload that takes a
        /// processor context.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            
        }
    }

}
