/*
 * Runs a batched FFT over slices of 512x512 Vector2 elements as six radix-8 compute passes (8^6 =
 * 512 x 512). The constructor allocates a scratch buffer as large as the whole batch and builds
 * one immutable constant buffer per pass. Perform binds each constant buffer in turn and calls
 * radix008A, which binds the source and destination, chooses a kernel, dispatches and unbinds. The
 * passes alternate between the scratch buffer and the target, so the input is read only by the
 * first pass and the result ends up in the target after the sixth. The chain only holds if
 * targetWriteView and targetReadView view the same buffer.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class FFT512x512 : IDisposable
    {
        /// <summary>
        /// Threads per group, matching the numthreads(128, 1, 1) noted at each pass.
        /// </summary>
        private const int COHERENCY_GRANULARITY = 128;

        private Direct3D11GraphicsDevice graphicsDevice;
        private FFTShaders shaders;
        /// <summary>
        /// One per pass, filled once by CreateCBuffers and never rewritten.
        /// </summary>
        private ImmutableConstantBuffer[] cbuffers = new ImmutableConstantBuffer[6];
        /// <summary>
        /// Scratch storage for the odd-numbered passes, one Vector2 per element of the batch.
        /// </summary>
        private ReadWriteStructuredBuffer tempBuffer;

        /// <summary>
        /// Number of 512x512 slices; fixes both the scratch size and the thread count.
        /// </summary>
        private int slices;

        public FFT512x512(Direct3D11GraphicsDevice graphicsDevice, int sliceCount)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FFTShaders>();

            slices = sliceCount;

            // The writeable buffer is disposed when the using block ends; only the wrapper kept in
            // tempBuffer outlives it and is freed in Dispose.
            using (WriteableStructuredBuffer b = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector2>(512 * slices * 512))
            {
                tempBuffer = ReadWriteStructuredBuffer.FromBuffer(b, StructuredBufferWriteViewOption.Default);
            }

            CreateCBuffers();

        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDisposeAll(cbuffers);
            SeldaVik.Core.Utilities.SafeDispose(ref tempBuffer);
        }

        public void Perform(Direct3D11GraphicsContext graphicsContext,  StructuredBufferWriteView targetWriteView, StructuredBufferReadView targetReadView, StructuredBufferReadView sourceReadView)
        {
            // One thread per eight elements: with 2 slices this is 2*262144/8 = 65536.
            int thread_count = (slices * 512 * 512) / 8;
            // Passed to radix008A only as the kernel selector; dividing by 8 before each pass
            // yields 32768, 4096, 512, 64, 8, 1, so only the last pass gets the second kernel.
            int ostride = 32768;

            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[0], 0, ResourceBindingStageFlags.Compute);
            // Pass 1 reads the caller's source into scratch; later passes alternate scratch ->
            // target -> scratch, ending in the target.
            radix008A(graphicsContext, tempBuffer.WriteView, sourceReadView, thread_count, ostride);

            ostride /= 8;
            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[1], 0, ResourceBindingStageFlags.Compute);
            radix008A(graphicsContext, targetWriteView, tempBuffer.ReadView, thread_count, ostride);

            ostride /= 8;
            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[2], 0, ResourceBindingStageFlags.Compute);
            radix008A(graphicsContext, tempBuffer.WriteView, targetReadView, thread_count, ostride);

            ostride /= 8;
            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[3], 0, ResourceBindingStageFlags.Compute);
            radix008A(graphicsContext, targetWriteView, tempBuffer.ReadView, thread_count, ostride);

            ostride /= 8;
            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[4], 0, ResourceBindingStageFlags.Compute);
            radix008A(graphicsContext, tempBuffer.WriteView, targetReadView, thread_count, ostride);

            ostride /= 8;
            // [numthreads(128, 1, 1)]
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffers[5], 0, ResourceBindingStageFlags.Compute);
            radix008A(graphicsContext, targetWriteView, tempBuffer.ReadView, thread_count, ostride);

        }

        /// <summary>
        /// Binds source at read slot 0 and destination at write slot 0, runs one dispatch, then
        /// clears both slots.
        /// </summary>
        private void radix008A(Direct3D11GraphicsContext graphicsContext, StructuredBufferWriteView destination, StructuredBufferReadView source, int thread_count, int istride)
        {
            // With any positive slice count this is exact: (slices*32768)/128 = 256 groups per
            // slice.
            int groupCount = thread_count / COHERENCY_GRANULARITY;

            graphicsContext.ResourceBindings.AttachBufferReadView(source, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(destination, 0, 0);

            // Follows the stride sequence from Perform: every pass but the last, where the stride
            // reaches 1, uses the first kernel.
            if (istride > 1)
            {
                graphicsContext.SetComputeState(shaders.Radix1());
            }
            else
            {
                graphicsContext.SetComputeState(shaders.Radix2());
            }

            graphicsContext.DispatchX(groupCount);

            // Clearing both slots lets the next pass bind this destination as its source, since
            // Direct3D 11 does not keep one resource bound for reading and writing at once.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);

        }

        /// <summary>
        /// Builds the six per-pass constants. istride starts at 32768 and is divided by 8 after
        /// each buffer (32768, 4096, 512, 64, 8, 1), while phase_base is multiplied by 8 each time.
        /// ostride stays 32768 for the first three buffers and is 64 for the last three, and
        /// pstride moves from 512 to 1 at the same point.
        /// </summary>
        private void CreateCBuffers()
        {
            int thread_count = (slices * 512 * 512) / 8;
            int ostride = 32768;
            int istride = ostride;

            // Starting value for the first pass; pass k receives this times 8^k.
            float phase_base = -2.396845e-005f;
            CB_Structure cb1 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 512,
                phase_base = phase_base,

            };
            this.cbuffers[0] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb1);
            istride /= 8; phase_base *= 8f;

            CB_Structure cb2 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 512,
                phase_base = phase_base,

            };
            this.cbuffers[1] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb2);
            istride /= 8; phase_base *= 8f;

            CB_Structure cb3 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 512,
                phase_base = phase_base,

            };
            this.cbuffers[2] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb3);
            istride /= 8; phase_base *= 8f;
            // 32768 / 512 = 64, the ostride for buffers four to six.
            ostride /= 512;

            CB_Structure cb4 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 1,
                phase_base = phase_base,

            };
            this.cbuffers[3] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb4);
            istride /= 8; phase_base *= 8f;

            CB_Structure cb5 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 1,
                phase_base = phase_base,

            };
            this.cbuffers[4] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb5);
            istride /= 8; phase_base *= 8f;

            CB_Structure cb6 = new CB_Structure
            {
                thread_count = (uint)thread_count,
                ostride = (uint)ostride,
                istride = (uint)istride,
                pstride = 1,
                phase_base = phase_base,

            };
            this.cbuffers[5] = graphicsDevice.ResourceFactory.CreateImmutableConstantBuffer<CB_Structure>(cb6);


        }

        /// <summary>
        /// Five 4-byte members uploaded in this order as each pass's constants.
        /// </summary>
        private struct CB_Structure
        {
            public uint thread_count;
            public uint ostride;
            public uint istride;
            public uint pstride;
            public float phase_base;
        }
    }


    /// <summary>
    /// Two compute entry points from the same effect file: Radix1 serves every pass with a stride
    /// above 1, Radix2 the final one.
    /// </summary>
    [ShaderCollection("Compute FFT", SchaderCollectionStorage.PreferShared)]
    public class FFTShaders : IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//fft/fft_512x512_sm4.fx", "Radix008A_CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs1;

        [ShaderDescriptor("/fx/algorithms//fft/fft_512x512_sm4.fx", "Radix008A_CS2", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs2;

        public ComputeShaderResource Radix1()
        {
            return this.cs1;
        }
        public ComputeShaderResource Radix2()
        {
            return this.cs2;
        }

        /// <summary>
        /// Disposes both kernels; FFT512x512 returns the whole collection through the factory
        /// rather than calling this directly.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.cs1);
            SeldaVik.Core.Utilities.SafeDispose(ref this.cs2);
        }

    }
}
