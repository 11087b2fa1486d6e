/*
 * Wraps one single-pass render command for a compositing effect. It registers its own slots in a
 * table builder supplied by the caller: an optional parameter buffer at register 0, a dry/wet
 * buffer at register 10, the input texture at slot 0, the mask texture at slot 32 and the mask
 * sampler at slot 1. It then builds the command from that builder. Each time, the caller sets the
 * pipeline, mask, dry/wet value, parameters and output size, and then calls Apply. Apply binds the
 * input and queues the command. The buffered values are uploaded through the WriteData callback
 * registered on the command.
 */
using SharpDX;
using SharpDX.DXGI;
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class CompositingEffectHolder : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer drywetcbuffer;
        private UnmanagedDynamicConstantBuffer defaultConstantBuffer;

        private SinglePassRenderCommand renderCommand;

        /// <summary>
        /// Each index is the position within the builder's list for that kind of entry, read from
        /// the count just before the matching Add. The indices therefore stay correct when the
        /// caller added entries first, as the effects do with a sampler at index 0.
        /// </summary>
        private int defaultConstantBufferIndex;
        private int dryWetTableIndex;

        private int inputTextureIndex;
        private int maskTextureIndex;
        private int maskSamplerIndex;

        /// <summary>
        /// Set by SetDryWet and read only in WriteData, so a new value reaches the GPU when the
        /// command's callbacks run, not when it is set.
        /// </summary>
        private float dryWet;

        public Texture2dReadView ReadView => this.renderCommand.ReadView;

        /// <summary>
        /// Returned by ref, so SetSampler and similar calls on it act on the command's own table.
        /// </summary>
        public ref ResourceBindingTable BindingTable => ref this.renderCommand.ResourceTable;

        public void SetPipelineState(PipelineState state)
        {
            this.renderCommand.SetPipelineStateRef(ref state);
        }

        public void AddCallback(Action<Direct3D11GraphicsContext> callback)
        {
            this.renderCommand.AddCallback(callback);
        }

        public CompositingEffectHolder(Direct3D11GraphicsDevice graphicsDevice, ResourceBindingTableBuilder tableBuilder, string name, int defaultConstantBufferSize)
        {
            this.graphicsDevice = graphicsDevice;

            this.drywetcbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();

            // A size of zero or less creates no parameter buffer and reserves no slot;
            // WriteDefaultBufferData and WriteData then skip it.
            if (defaultConstantBufferSize > 0)
            {
                this.defaultConstantBufferIndex = tableBuilder.ConstantBufferCount;
                tableBuilder.AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);
                this.defaultConstantBuffer = graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(defaultConstantBufferSize, 0, ResourceBindingStageFlags.Pixel);
            }

            // For example, with no constant buffer entries added earlier, the parameter buffer
            // gets index 0 and dry/wet gets index 1. Without a parameter buffer, dry/wet gets
            // index 0.
            this.dryWetTableIndex = tableBuilder.ConstantBufferCount;
            tableBuilder.AddConstantBufferEntry(10, 1, ResourceBindingStageFlags.Pixel);

            this.inputTextureIndex = tableBuilder.ShaderResourceCount;
            tableBuilder.AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel);

            this.maskTextureIndex = tableBuilder.ShaderResourceCount;
            tableBuilder.AddShaderResourcesEntry(32, 1, ResourceBindingStageFlags.Pixel);

            this.maskSamplerIndex = tableBuilder.SamplerCount;
            tableBuilder.AddSamplerEntry(1, 1, ResourceBindingStageFlags.Pixel);

            // Built from the finished builder, so the indices captured above address entries of
            // its resource table.
            this.renderCommand = new SinglePassRenderCommand(this.graphicsDevice, tableBuilder, name);
            // WriteData is the first callback; AddCallback lets effects add more after it.
            this.renderCommand.AddCallback(WriteData);

            this.renderCommand.ResourceTable.SetConstantBuffer(this.dryWetTableIndex, 0, drywetcbuffer.NativePointer);
            this.renderCommand.ResourceTable.SetSampler(this.maskSamplerIndex, 0, this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer);
            if (this.defaultConstantBuffer != null)
            {
                this.renderCommand.ResourceTable.SetConstantBuffer(this.defaultConstantBufferIndex, 0, defaultConstantBuffer.NativePointer);
            }
            // The mask texture starts unbound; SetMaskProperties binds one only when a local mask
            // is enabled.
            this.renderCommand.ResourceTable.SetShaderResource(this.maskTextureIndex, 0, IntPtr.Zero);
            this.renderCommand.ResourceTable.SetSampler(this.maskSamplerIndex, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Copies data to offset 0 of the parameter buffer, and WriteData's Flush uploads it later.
        /// The write is silently dropped when the constructor created no buffer.
        /// </summary>
        public void WriteDefaultBufferData<T>(ref T data) where T : struct
        {
            if (this.defaultConstantBuffer != null)
            {
                defaultConstantBuffer.Write(0, ref data);
            }
        }

        public void SetDryWet(float dryWet)
        {
            this.dryWet = dryWet;
        }

        public void SetProperties(Texture2dReadView inputView, Size2? outputSize = null, RenderState customRenderState = null)
        { 
            // The output size falls back to the input's size, and the format is always 8-bit RGBA.
            this.renderCommand.SetOutputProperties(outputSize != null ? outputSize.Value : inputView.Size, false, Format.R8G8B8A8_UNorm);
            this.renderCommand.SetRenderState(customRenderState);
        }

        public void SetMaskProperties(EffectUnitMaskProperties maskProperties, PipelineState maskPipelineState)
        {
            // Null is treated as EffectUnitMaskProperties.Default. The masked pipeline replaces
            // any earlier SetPipelineState, so effects set the plain pipeline first and call this
            // afterwards.
            maskProperties = maskProperties != null ? maskProperties : EffectUnitMaskProperties.Default;

            if (maskProperties.UseMask && maskProperties.LocalMask != null)
            {
                this.renderCommand.ResourceTable.SetShaderResource(maskTextureIndex, 0, maskProperties.LocalMask.View.NativePointer);
                SetPipelineState(maskPipelineState);
            }
            else
            {
                this.renderCommand.ResourceTable.SetShaderResource(maskTextureIndex, 0, IntPtr.Zero);
                this.renderCommand.ResourceTable.SetSampler(maskSamplerIndex, 0, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Flushes the parameter buffer if there is one, then writes the current dry/wet value. It
        /// runs as the command's callback, so the values used are the latest ones set before
        /// execution.
        /// </summary>
        private void WriteData(Direct3D11GraphicsContext graphicsContext)
        {
            if (this.defaultConstantBuffer != null)
            {
                defaultConstantBuffer.Flush(graphicsContext);
            }
            graphicsContext.WriteConstantBuffer(this.drywetcbuffer, dryWet);
        }

        public void Apply(Texture2dReadView inputView)
        {
            // Binds the input at call time, then queues the command. ReadView gives the result.
            this.renderCommand.ResourceTable.SetShaderResource(inputTextureIndex, 0, inputView.View.NativePointer);
            this.graphicsDevice.CommandEncoder.PushBaseCommand(this.renderCommand);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.renderCommand);
            SeldaVik.Core.Utilities.SafeDispose(ref this.drywetcbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.defaultConstantBuffer);
        }
    }
}
