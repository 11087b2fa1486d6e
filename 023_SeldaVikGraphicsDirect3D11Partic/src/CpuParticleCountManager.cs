/*
 * Tracks particle emission counts on the CPU and mirrors them into a constant buffer that compute
 * shaders read at slot 11. Each emitter result arrives through HandleStaticResult, HandleUavResult
 * or HandleBuffer. The last two first copy a GPU-side count into a small raw buffer and then into
 * a staging buffer so the CPU can read it. Counts advance as a ring of MaxParticles slots:
 * EmitOffset wraps, EmitCount is capped, and ThisFrameCount and ThisFrameStartOffset describe the
 * current frame's batch. Each change is written to the constant buffer at once, so dispatches and
 * draws that follow see the same numbers.
 */
using SeldaVik.Core.Maths;
using System;
using SharpDX.Direct3D11;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class CpuParticleCountManager :
        IParticleEmitterResultHandler,
        IParticleCountHandler
    {
        //0 : EmitCount
        //1 : EmitOffset
        //2 : ThisFrameCount
        //3 : ThisFrameStartOffset
        private ParticleEmitData currentEmitData;
        /// <summary>
        /// Receives a full copy of currentEmitData on every counter change through UpdateInternal.
        /// </summary>
        private DynamicConstantBuffer cbEmitBuffer;

        //cpu readback
        private WriteableRawBuffer tempBuffer;
        /// <summary>
        /// The CPU can only read data after it has gone through this staging buffer. tempBuffer is
        /// the 16-byte GPU-side target that receives counts first.
        /// </summary>
        private StagingBuffer readbackBuffer;

        public int EmitCount => (int)currentEmitData.EmitCount;
        public int ThisFrameCount => (int)currentEmitData.ThisFrameCount;
        /// <summary>
        /// True once EmitCount has reached the cap that HandleStaticResult enforces.
        /// </summary>
        public bool IsFull => currentEmitData.EmitCount == currentEmitData.MaxParticles;

        public ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext)
        {
            return currentEmitData;
        }

        /// <summary>
        /// Copies bytes 0 to 4 of the emit constant buffer, its first 32-bit value, into
        /// destinationBuffer at destinationOffset, entirely on the GPU.
        /// </summary>
        public void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, SharpDX.Direct3D11.Buffer destinationBuffer, int destinationOffset)
        {
            ((DeviceContext)graphicsContext).CopySubresourceRegion(
                (SharpDX.Direct3D11.Buffer)cbEmitBuffer, 0,
                new ResourceRegion(0, 0, 0, 4, 1, 1),
                destinationBuffer, 0,
                destinationOffset, 0, 0);
        }

        public CpuParticleCountManager(Direct3D11GraphicsDevice graphicsDevice, int maxParticles)
        {
            this.cbEmitBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ParticleEmitData>();
            this.tempBuffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                sizeof(uint) * 4,
                new RawBufferBinding(RawBufferReadFlags.None, RawBufferWriteMode.Readonly),
                null);

            this.readbackBuffer = graphicsDevice.ResourceFactory.CreateStagingBuffer(sizeof(uint) * 4);

            // The ring starts empty. MaxParticles is used as a modulus later, so zero makes the
            // first HandleStaticResult throw DivideByZeroException.
            currentEmitData.MaxParticles = (uint)maxParticles;
            currentEmitData.EmitCount = 0;
            currentEmitData.EmitOffset = 0;
            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = 0;
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbEmitBuffer, 11, ResourceBindingStageFlags.Compute);
        }

        /// <summary>
        /// Attaches the counters before dispatching EmitCount threads in groups of 128.
        /// DispatchEmitted does not attach, so it relies on an earlier Attach.
        /// </summary>
        public void DispatchAll(Direct3D11GraphicsContext context)
        {
            Attach(context);
            context.DispatchX((int)currentEmitData.EmitCount, 128);
        }

        public void DispatchEmitted(Direct3D11GraphicsContext context)
        {
            context.DispatchX((int)currentEmitData.ThisFrameCount, 128);
        }

        public void ResetCounter(Direct3D11GraphicsContext context)
        {
            currentEmitData.EmitCount = 0;
            currentEmitData.EmitOffset = 0;
            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = 0;
            UpdateInternal(context);
        }

        /// <summary>
        /// Starts a new frame's batch where the ring's write position currently is, keeping the
        /// running total.
        /// </summary>
        public void ResetFrame(Direct3D11GraphicsContext context)
        {
            currentEmitData.ThisFrameCount = 0;
            currentEmitData.ThisFrameStartOffset = currentEmitData.EmitOffset;
            UpdateInternal(context);
        }

        void UpdateInternal(Direct3D11GraphicsContext context)
        {
            context.WriteConstantBuffer(cbEmitBuffer, ref currentEmitData);
        }

        public void Dispose()
        {
            cbEmitBuffer.Dispose();
            tempBuffer.Dispose();
            readbackBuffer.Dispose();
        }

        public void HandleDidNotRun(Direct3D11GraphicsContext context)
        {
        }

        /// <summary>
        /// For example, with MaxParticles 1000, EmitOffset 900 and EmitCount 800, adding 200 gives
        /// EmitOffset 1100 % 1000 = 100, EmitCount min(1000, 1000) = 1000, and ThisFrameCount grows
        /// by 200.
        /// </summary>
        public void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount)
        {
            currentEmitData.EmitOffset += elementCount;
            currentEmitData.EmitOffset = currentEmitData.EmitOffset % currentEmitData.MaxParticles;

            currentEmitData.EmitCount += elementCount;
            currentEmitData.EmitCount = Math.Min(currentEmitData.EmitCount, currentEmitData.MaxParticles);

            currentEmitData.ThisFrameCount += elementCount;
            UpdateInternal(context);
        }

        public void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView writeView)
        {
            var d3d11Context = (DeviceContext)context;

            // The write view's hidden structure counter is copied into tempBuffer at offset 0,
            // then to staging, and its first uint is read as the emitted count.
            context.CopyStructureCount(writeView, tempBuffer, 0);
            context.Copy(tempBuffer, readbackBuffer);
            using (var readStream = readbackBuffer.AcquireReadStream(d3d11Context))
            {
                uint count = readStream.DataStream.Read<uint>();
                HandleStaticResult(context, count);
            }
        }

        public void HandleBuffer(Direct3D11GraphicsContext context, SharpDX.Direct3D11.Buffer buffer, int offset)
        {
            var d3d11Context = (DeviceContext)context;

            // Takes only the 4 bytes at offset in the source buffer, so the count there must be a
            // single uint.
            var srcRegion = new ResourceRegion(offset, 0, 0, offset + sizeof(uint), 1, 1);
            d3d11Context.CopySubresourceRegion(buffer, 0, srcRegion, (SharpDX.Direct3D11.Buffer)tempBuffer, 0, 0, 0, 0);
            context.Copy(tempBuffer, readbackBuffer);
            using (var readStream = readbackBuffer.AcquireReadStream(d3d11Context))
            {
                uint count = readStream.DataStream.Read<uint>();
                HandleStaticResult(context, count);
            }
        }

        public void DrawPoints(Direct3D11GraphicsContext graphicsContext)
        {
            // Draws EmitCount points, which is capped at MaxParticles, rather than only this
            // frame's batch.
            graphicsContext.DrawPoints(EmitCount, 0);
        }

        public void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry)
        {
            geometry.DrawInstanced(graphicsContext, EmitCount);
        }

        public Dispatcher GetDispatcherForEmitted()
        {
            // The group count comes from EmitCount and 128 via MathUtils.iDivUp, matching the
            // 128-thread groups used by DispatchAll.
            return new Dispatcher(new Int3(MathUtils.iDivUp((int)currentEmitData.EmitCount, 128), 1, 1));
        }
    }
}
