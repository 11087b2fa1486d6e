/*
 * Sets up one color-matrix pass for the compositing pipeline. The processor context calls Apply
 * right before it binds the input texture and draws, so Apply only has to choose a pipeline state
 * and upload the matrix. The pipeline state comes from a shared shader collection and depends on
 * the mask in effect: a local mask, the context's global mask, or none. The matrix travels through
 * a dynamic constant buffer bound to pixel-shader slot 0. Dispose frees that buffer and hands the
 * shader collection back to the factory that created it.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Color matrix effect processor context unit.
    /// </summary>
    public class ColorMatrixEffectUnit
        : IEffectUnit
    {
        /// <summary>
        /// Values here are read on every Apply call, so edits take effect on the next pass without
        /// rebuilding the unit.
        /// </summary>
        public class Properties
        {
            public Matrix ColorMatrix = Matrix.Identity;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private ColorMatrixShader shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return this.descriptor; } }

        public Properties EffectProperties { get; private set; }

        /// <summary>
        /// Initialize the new instance of <see cref="ColorMatrixEffectUnit"/>.
        /// </summary>
        public ColorMatrixEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Sized for one Matrix, the only value written into it in Apply.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new ColorMatrixShader(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext graphicsContext = this.graphicsDevice.GraphicsContext;

            // A local mask takes priority over the global one. UseLocalMask is true only when
            // masking is on, the mode is Local and LocalMask is set. If UseMask is on and the mode
            // is Local but there is no LocalMask, control falls to the global-mask branch below.
            if (this.EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(this.EffectProperties.MaskProperties.LocalMask);
                PipelineState pipelineState = shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(pipelineState);
            }
            else if (processorContext.MaskTexture != null && this.EffectProperties.MaskProperties.UseMask)
            {
                PipelineState pipelineState = shaders.GetPipelineStateMask();
                graphicsContext.SetPipelineState(pipelineState);
            }
            else
            {
                PipelineState pipelineState = shaders.GetPipelineState();
                graphicsContext.SetPipelineState(pipelineState);
            }

            Matrix colorMatrix = this.EffectProperties.ColorMatrix;
            // Matrix is a struct, so this transposes only the local copy. The stored ColorMatrix
            // keeps its own layout between calls.
            colorMatrix.Transpose();
            graphicsContext.WriteConstantBuffer(constantBuffer, ref colorMatrix);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            this.constantBuffer.Dispose();
            // The collection was requested with PreferShared storage, so it is released back to
            // the factory rather than disposed here.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
