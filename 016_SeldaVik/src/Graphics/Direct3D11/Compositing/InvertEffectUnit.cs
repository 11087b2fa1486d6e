/*
 * Sets up one invert pass that needs no constants. Apply only picks a pipeline state from a shared
 * InvertShaders collection, by Mode and by whether a mask is in effect; the processor context then
 * binds the input and draws. Dispose releases the shader collection, the only resource this unit
 * holds.
 */
using System;

using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class InvertEffectUnit
        : IEffectUnit
    {
        public class Properties
        {
            /// <summary>
            /// Chooses the shader variant, and is passed together with the mask flag on every
            /// Apply.
            /// </summary>
            public InvertShaders.Mode Mode;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private InvertShaders shaders;
        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }
        public Properties EffectProperties { get; private set; }

        public InvertEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new InvertShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);
            // Default descriptor: no mip chain and no clear color.
            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            var graphicsContext = graphicsDevice.GraphicsContext;

            // Local mask first, binding LocalMask for this pass only; then the global mask if the
            // context has one and UseMask is set.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Mode, true);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Mode, true);
                graphicsContext.SetPipelineState(pipelineState);
            }
            else
            {
                // false selects the unmasked variant for the same Mode.
                PipelineState pipelineState = shaders.GetPipelineState(this.EffectProperties.Mode, false);
                graphicsContext.SetPipelineState(pipelineState);
            }
        }
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
