/*
 * Keeps a particle system's count and its indirect dispatch and draw arguments on the GPU. The
 * constructor runs the reset shader once with the particle capacity. Each emitter result then
 * reaches HandleStaticResult, HandleUavResult or HandleBuffer. Each of these runs the
 * update-counter shader over emitBuffer and dispatchBuffer, then copies emitBuffer into
 * cbEmitBuffer, which Attach binds at constant slot 11. The dispatch and draw methods read their
 * arguments from fixed byte offsets in dispatchBuffer, and GetEmitData reads the emit record back
 * to the CPU.
 */
using System;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GpuParticleCountManager : IParticleEmitterResultHandler, IParticleCountHandler, IDisposable
    {
        /// <summary>
        /// Mirrors the shader's parameter constant buffer as five uints, 20 bytes, so field order
        /// matters. resetMaxParticles holds the capacity only in the constructor's reset pass, and
        /// lastEmitCount carries an emit count known on the CPU.
        /// </summary>
        private struct cbParams
        {
            public uint resetMaxParticles;
            public uint lastEmitCount;

            public uint requiredThreadGroup;

            public uint regionID;
            public uint startRegionOffset;
        }

        /// <summary>
        /// Byte offsets into dispatchBuffer. Byte 0 takes the incoming count, and each dispatch
        /// block is three uints (bytes 4 to 15 and 16 to 27). The four draw arguments run from byte
        /// 28 to 43, which is why the buffer holds 11 uints.
        /// </summary>
        const int CounterLocation = 0;
        const int IndirectDispatchLocation = 4;
        const int ThisFrameIndirectDispatchLocation = 16;
        const int DrawLocation = 28;


        private readonly CounterShaders counterShaders;
        private DefaultConstantBuffer cbEmitBuffer;
        private DynamicConstantBuffer cbParamsBuffer;
        private cbParams param;

        private WriteableStructuredBuffer emitBuffer;
        private StructuredBufferWriteView writeEmitBuffer;
        private StructuredBufferReadView readEmitBuffer;

        private WriteableRawBuffer dispatchBuffer;
        private RawBufferWriteView writeDispatchBuffer;

        private StagingBuffer readbackBuffer;

        public bool IsFull => false;

        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext)
        {
            // The staging copy, sized to one ParticleEmitData, is the CPU-readable path, and the
            // record is read from its byte 0.
            graphicsContext.Copy(this.emitBuffer, this.readbackBuffer);
            return graphicsContext.ReadbackPipeline.ReadScalarDebug<ParticleEmitData>((Buffer)readbackBuffer, 0);
        }

        /// <summary>
        /// Copies bytes 0 to 3 of cbEmitBuffer, the first uint of the emit record, to
        /// destinationOffset in destinationBuffer; for buffers the region's left and right are byte
        /// offsets.
        /// </summary>
        public void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, Buffer destinationBuffer, int destinationOffset)
        {
            ((DeviceContext)graphicsContext).CopySubresourceRegion((Buffer)this.cbEmitBuffer, 0,
                new ResourceRegion(0, 0, 0, 4, 1, 1), destinationBuffer, 0, destinationOffset);
        }

        public GpuParticleCountManager(
            Direct3D11GraphicsDevice graphicsDevice,
            CounterShaders counterShaders,
            int maxParticles)
        {
            this.counterShaders = counterShaders;
            this.cbEmitBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<ParticleEmitData>();
            this.readbackBuffer = graphicsDevice.ResourceFactory.CreateStagingBuffer(this.cbEmitBuffer.Size);
            this.cbParamsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbParams>();
            this.emitBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<ParticleEmitData>(1);
            this.readEmitBuffer = this.emitBuffer.AcquireReadView();
            this.writeEmitBuffer = this.emitBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            // The buffer is usable both as indirect arguments and as a UAV, so the counter shader
            // can write the arguments that DispatchIndirect and DrawInstancedIndirect then read.
            this.dispatchBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                11 * sizeof(uint),
                new RawBufferBinding(RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView),
                null);
            this.writeDispatchBuffer = this.dispatchBuffer.AcquireWriteView();

            // Reset pass: parameters with the full capacity go to constant slot 0 and the emit
            // record to UAV 0, then one thread group runs. Only UAV 0 is freed afterwards, so the
            // shader and constant buffer stay bound.
            var shader = this.counterShaders.Reset();
            this.param.lastEmitCount = 0;
            this.param.regionID = 0;
            this.param.requiredThreadGroup = 128;
            this.param.resetMaxParticles = (uint)maxParticles;
            this.param.startRegionOffset = 0;
            graphicsDevice.GraphicsContext.WriteConstantBuffer(this.cbParamsBuffer, ref this.param);
            graphicsDevice.GraphicsContext.SetComputeState(shader);
            graphicsDevice.GraphicsContext.ResourceBindings
                .AttachConstantBuffer(this.cbParamsBuffer, 0, ResourceBindingStageFlags.All);
            graphicsDevice.GraphicsContext.ResourceBindings
                .AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            graphicsDevice.GraphicsContext.DispatchX(1);
            graphicsDevice.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        /// <summary>
        /// Shaders reading slot 11 see the emit record as last copied by HandleStaticResult,
        /// HandleUavResult or HandleBuffer.
        /// </summary>
        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbEmitBuffer, 11, ResourceBindingStageFlags.All);
        }

        public void DispatchAll(Direct3D11GraphicsContext context)
        {
            context.DispatchIndirect(this.dispatchBuffer, IndirectDispatchLocation);
        }

        /// <summary>
        /// Uses the block at byte 16, not the one at byte 4 that DispatchAll uses.
        /// </summary>
        public void DispatchEmitted(Direct3D11GraphicsContext context)
        {
            context.DispatchIndirect(this.dispatchBuffer, ThisFrameIndirectDispatchLocation);
        }

        /// <summary>
        /// Binds only the emit record as UAV 0; no constant buffer is attached here.
        /// </summary>
        public void ResetCounter(Direct3D11GraphicsContext context)
        {
            var shader = this.counterShaders.ResetCounter();
            context.SetComputeState(shader);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        /// <summary>
        /// Same steps as ResetCounter, but with the reset-frame shader.
        /// </summary>
        public void ResetFrame(Direct3D11GraphicsContext context)
        {
            var shader = this.counterShaders.ResetFrame();
            context.SetComputeState(shader);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
        }


        /// <summary>
        /// Releases all eight resources made in the constructor; counterShaders is passed in and is
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            this.cbEmitBuffer.Dispose();
            this.readbackBuffer.Dispose();
            this.cbParamsBuffer.Dispose();
            this.emitBuffer.Dispose();
            this.readEmitBuffer.Dispose();
            this.writeEmitBuffer.Dispose();
            this.dispatchBuffer.Dispose();
            this.writeDispatchBuffer.Dispose();
        }

        public void HandleDidNotRun(Direct3D11GraphicsContext context)
        {
        }

        /// <summary>
        /// Handles a count known on the CPU, which travels in lastEmitCount: elementCount 500 gives
        /// lastEmitCount 500 and resetMaxParticles 0. UpdateCounter(false) then runs with
        /// dispatchBuffer as UAV 1. The final CopyResource needs emitBuffer and cbEmitBuffer to be
        /// the same size.
        /// </summary>
        public void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount)
        {
            ComputeShaderResource shader = this.counterShaders.UpdateCounter(false);

            this.param.lastEmitCount = elementCount;
            this.param.regionID = 0;
            this.param.requiredThreadGroup = 128;
            this.param.resetMaxParticles = 0;
            this.param.startRegionOffset = 0;
            context.WriteConstantBuffer(this.cbParamsBuffer, ref this.param);

            context.SetComputeState(shader);
            context.ResourceBindings.AttachConstantBuffer(this.cbParamsBuffer, 0, ResourceBindingStageFlags.All);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            ((DeviceContext)context).CopyResource((Buffer)this.emitBuffer, (Buffer)this.cbEmitBuffer);
        }

        /// <summary>
        /// The emitter's append counter is copied to byte 0 of dispatchBuffer before
        /// UpdateCounter(true) runs, and cbParamsBuffer is bound with whatever it last held.
        /// </summary>
        public void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView writeView)
        {
            var deviceContext = (DeviceContext)context;
            context.CopyStructureCount(writeView, this.dispatchBuffer, 0);

            var shader = this.counterShaders.UpdateCounter(true);

            context.SetComputeState(shader);
            context.ResourceBindings.AttachConstantBuffer(this.cbParamsBuffer, 0, ResourceBindingStageFlags.All);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            deviceContext.CopyResource((Buffer)this.emitBuffer, (Buffer)this.cbEmitBuffer);
        }

        /// <summary>
        /// Works like HandleUavResult, but the count is a uint already in a GPU buffer. Bytes
        /// offset to offset+3 go to byte 0 of dispatchBuffer, so offset 4 copies bytes 4 to 7.
        /// </summary>
        public void HandleBuffer(Direct3D11GraphicsContext context,
            Buffer buffer, int offset)
        {
            var deviceContext = (DeviceContext)context;
            var sourceRegion = new ResourceRegion(offset, 0, 0, offset + 4, 1, 1);
            deviceContext.CopySubresourceRegion(buffer, 0, sourceRegion, (Buffer)this.dispatchBuffer, 0, 0, 0, 0);
            
            var shader = this.counterShaders.UpdateCounter(true);
            context.SetComputeState(shader);
            context.ResourceBindings.AttachConstantBuffer(this.cbParamsBuffer, 0, ResourceBindingStageFlags.All);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeEmitBuffer, 0, -1);
            context.ResourceBindings.AttachBufferWriteViewCompute(this.writeDispatchBuffer, 1);
            context.DispatchX(1);
            context.ResourceBindings.DetachComputeResourceWriteView(0);
            context.ResourceBindings.DetachComputeResourceWriteView(1);
            deviceContext.CopyResource((Buffer)this.emitBuffer, (Buffer)this.cbEmitBuffer);
        }



        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.DrawInstancedIndirect(this.dispatchBuffer, DrawLocation);
        }

        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
        }

        /// <summary>
        /// Wraps the block at byte 4, the same one DispatchAll uses.
        /// </summary>
        public Dispatcher GetDispatcherForEmitted()
        {
            return new Dispatcher(this.dispatchBuffer, IndirectDispatchLocation);
        }
    }
}
