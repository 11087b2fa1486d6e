/*
 * Sets up one hue, saturation, contrast and brightness pass. Apply chooses the masked or unmasked
 * pipeline state from a shared HSCBShader collection. It copies the four adjustment values into
 * the shader's cbuffer struct and uploads it to pixel constant slot 0. The processor context binds
 * the input and draws right after Apply returns. Dispose frees the buffer and releases the shader
 * collection.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

using static SeldaVik.Graphics.Direct3D11.Compositing.HSCBShader;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class HSCBEffectUnit
        : IEffectUnit
    {
        /// <summary>
        /// All four values default to zero and are copied unchanged on each Apply; no range checks
        /// are made here.
        /// </summary>
        public class Properties
        {
            public float hueShift;
            public float brightness;
            public float contrast;
            public float saturation;

            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }

        private Direct3D11GraphicsDevice graphicsDevice;

        private HSCBShader shaders;
        private DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;

        public EffectUnitDescriptor Descriptor { get { return descriptor; } }
        public Properties EffectProperties { get; private set; }

        public HSCBEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Sized by HSCBShader.cbuffer, so the uploaded struct matches the layout that the
            // shader class defines.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<HSCBShader.cbuffer>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection
                (() => new HSCBShader(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }
        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            var graphicsContext = graphicsDevice.GraphicsContext;

            // Mask precedence: the local mask when UseLocalMask holds; otherwise the global mask
            // if the context has one and UseMask is set; otherwise no mask.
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


            // Copied field by field because Properties is a class and the upload needs the cbuffer
            // struct. Changing that struct's fields means updating this initializer.
            cbuffer data = new cbuffer()
            {
                brightness = EffectProperties.brightness,
                contrast = EffectProperties.contrast,
                hueShift = EffectProperties.hueShift,
                saturation = EffectProperties.saturation,
            };

            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
