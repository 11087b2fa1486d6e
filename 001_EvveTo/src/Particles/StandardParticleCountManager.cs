/*
 * Tracks particle emission counts on the CPU and pushes them to shaders as an EmitData constant
 * buffer. A result arrives as a plain count, a UAV's hidden counter, or a uint inside a GPU
 * buffer. The last two are copied into a 16-byte raw buffer, copied to a staging buffer, read back
 * synchronously and then added through HandleStaticResult. Offsets treat particle storage as a
 * ring of MaxParticles slots. Reset with a nonzero capacity must come first, because a
 * MaxParticles of 0 makes the modulo in HandleStaticResult throw DivideByZeroException.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace EvveTo.Particles
{
    public class StandardParticleCountManager : IParticleEmitterResultHandler, IParticleCountManager, IDisposable
    {
        private ConstantBuffer<EmitData> cbEmitBuffer;

        private DX11RawBuffer rawTempBuffer;
        private DX11RawBuffer rawStagingBuffer;

        public SharpDX.Direct3D11.Buffer EmitDataBuffer { get { return cbEmitBuffer.Buffer; } }
        public int EmitCount { get { return (int)currentEmitData.EmitCount; } }
        public int ThisFrameCount { get { return (int)currentEmitData.ThisFrameCount; } }

        /// <summary>
        /// The CPU copy is the source of truth; every change is written to the GPU through
        /// UpdateInternal.
        /// </summary>
        private EmitData currentEmitData = new EmitData();

        public StandardParticleCountManager(RenderDevice device)
        {
            cbEmitBuffer = new ConstantBuffer<EmitData>(device);
            rawTempBuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings(false, false, eRawBufferWriteMode.Counter));
            rawStagingBuffer = DX11RawBuffer.CreateStaging(rawTempBuffer);
        }

        public void DispatchAll(RenderContext context, int groupSize = 64)
        {
            // One thread per live particle, where live means up to MaxParticles once the ring has
            // filled.
            context.DispatchX((int)(currentEmitData.EmitCount), groupSize);
        }

        public void DispatchThisFrameEmit(RenderContext context, int groupSize = 64)
        {
            context.DispatchX((int)currentEmitData.ThisFrameCount, groupSize);
        }

        public void Reset(RenderContext context, uint maxParticles)
        {
            this.currentEmitData.MaxParticles = maxParticles;
            this.currentEmitData.EmitCount = 0;
            this.currentEmitData.EmitOffset = 0;
            this.currentEmitData.ThisFrameCount = 0;

            this.UpdateInternal(context);
        }

        /// <summary>
        /// Unlike Reset, this keeps MaxParticles.
        /// </summary>
        public void ResetCounter(RenderContext context)
        {
            this.currentEmitData.EmitCount = 0;
            this.currentEmitData.EmitOffset = 0;
            this.currentEmitData.ThisFrameCount = 0;
            this.UpdateInternal(context);
        }

        public void ResetFrame(RenderContext context)
        {
            this.currentEmitData.ThisFrameCount = 0;
            // Marks where this frame's emits start in the ring, so shaders can find the particles
            // emitted since the last ResetFrame.
            this.currentEmitData.ThisFrameStartOffset = this.currentEmitData.EmitOffset;
            this.UpdateInternal(context);
        }


        private void UpdateInternal(RenderContext context)
        {
            cbEmitBuffer.Update(context, ref currentEmitData);
        }

        public void Dispose()
        {
            cbEmitBuffer.Dispose();
            rawStagingBuffer.Dispose();
            rawTempBuffer.Dispose();
        }

        public void HandleDidNotRun(RenderContext context)
        {
            //noop
        }

        public void HandleStaticResult(RenderContext context, uint elementCount)
        {

            // Example: MaxParticles 100, EmitOffset 90, EmitCount 95 and 20 new particles give an
            // offset of 110 % 100 = 10, an EmitCount of min(115, 100) = 100, and a ThisFrameCount
            // 20 higher.
            this.currentEmitData.EmitOffset += elementCount;
            this.currentEmitData.EmitOffset = this.currentEmitData.EmitOffset % this.currentEmitData.MaxParticles;
            this.currentEmitData.EmitCount += elementCount;
            this.currentEmitData.EmitCount = System.Math.Min(this.currentEmitData.EmitCount, currentEmitData.MaxParticles);
            this.currentEmitData.ThisFrameCount += elementCount;
            UpdateInternal(context);
        }

        public void HandleUavResult(RenderContext context, UnorderedAccessView uav)
        {
            // The UAV's hidden counter is written to byte 0 of the temp buffer. Mapping the
            // staging copy then makes the CPU wait until the GPU has produced it.
            context.Context.CopyStructureCount(rawTempBuffer.Buffer, 0, uav);
            context.Context.CopyResource(rawTempBuffer.Buffer, rawStagingBuffer.Buffer);
            DataStream stream = rawStagingBuffer.MapForRead(context);
            uint result = stream.Read<uint>();
            rawStagingBuffer.Unmap(context);
            this.HandleStaticResult(context, result);
        }

        public void HandleBuffer(RenderContext context, SharpDX.Direct3D11.Buffer buffer, int offset)
        {
            // The region covers bytes offset to offset + 4, which is a single uint at that byte
            // offset in the source buffer.
            ResourceRegion region = new ResourceRegion(offset, 0, 0, offset + 4, 1, 1);
            context.Context.CopySubresourceRegion(buffer, 0, region, rawTempBuffer.Buffer, 0);
            context.Context.CopyResource(rawTempBuffer.Buffer, rawStagingBuffer.Buffer);
            DataStream stream = rawStagingBuffer.MapForRead(context);
            uint result = stream.Read<uint>();
            rawStagingBuffer.Unmap(context);
            this.HandleStaticResult(context, result);
        }
    }
}
