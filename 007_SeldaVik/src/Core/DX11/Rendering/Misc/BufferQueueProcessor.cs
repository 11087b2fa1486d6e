/*
 * Runs compute passes from the "misc.BufferQueue" shader to advance the history held in a
 * BufferQueue. Reset seeds the read buffer from the queue's data buffer. Each Apply variant first
 * shifts existing history from the read buffer into the write buffer, then appends new per-queue
 * values into the write buffer. Each Apply variant then calls queue.Increment, which swaps the
 * buffers so the result becomes the next input. All passes share one effect instance, so values
 * set by semantic in one pass stay bound for the next pass unless they are set again.
 */
namespace SeldaVik.Core.DX11.Rendering.Misc {
    using SeldaVik.DX11;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX.Direct3D11;
    using SharpDX;
    using EvveTo.Particles;

    public class BufferQueueProcessor {
        readonly RenderDevice device;
        EffectInstance shader;
        public BufferQueueProcessor(RenderDevice device) {
            this.device = device;
            // A single effect instance is reused for every technique. This object owns it and
            // releases it in Dispose.
            this.shader = ShaderManager.Instance.GetShaderInstance(device, @"misc.BufferQueue", null);
        }
        public void Dispose() {
            this.shader.Dispose();
        }
        /// <summary>
        /// Writes into ReadBuffer, the buffer the next Apply reads from. It neither swaps buffers
        /// nor resets the queue's Offset counter.
        /// </summary>
        public void Reset(RenderContext context, BufferQueue queue) {
            shader.SelectTechnique("Reset");
            shader.SetBySemantic("DATABUFFER", queue.DataBuffer.ShaderView);
            shader.SetBySemantic("RWDATABUFFER", queue.ReadBuffer.UnorderedView);
            shader.SetBySemantic("QUEUESIZE", queue.QueueSize);
            shader.SetBySemantic("QUEUECOUNT", queue.QueueCount);
            shader.ApplyPass(context, 0);
            // Ceiling divisions make a partial group still dispatch. QueueSize 100 gives (100 +
            // 31) / 32 = 4 groups in X, and QueueCount 10 gives (10 + 7) / 8 = 2 groups in Y.
            int dx = (queue.QueueSize + 31) / 32;
            int dy = (queue.QueueCount + 7) / 8;
            context.Context.Dispatch(dx, dy, 1);
            context.CleanUpCS();
        }

        /// <summary>
        /// First shifts history from ReadBuffer into WriteBuffer across a QueueSize by QueueCount
        /// grid. Then it appends the queue's own DataBuffer.
        /// </summary>
        public void Apply(RenderContext context, BufferQueue queue) {
            shader.SelectTechnique("OffsetData");
            shader.SetBySemantic("DATABUFFER", queue.ReadBuffer.ShaderView);
            shader.SetBySemantic("RWDATABUFFER", queue.WriteBuffer.UnorderedView);
            shader.SetBySemantic("QUEUESIZE", queue.QueueSize);
            shader.SetBySemantic("QUEUECOUNT", queue.QueueCount);
            shader.ApplyPass(context, 0);
            int dx = (queue.QueueSize + 31) / 32;
            int dy = (queue.QueueCount + 7) / 8;
            context.Context.Dispatch(dx, dy, 1);

            // RWDATABUFFER and the size constants are not set again here. The append pass
            // therefore writes into the same WriteBuffer the shift pass just filled.
            shader.SelectTechnique("AppendData");
            shader.SetBySemantic("DATABUFFER", queue.DataBuffer.ShaderView);
            shader.ApplyPass(context, 0);
            // The append pass runs one thread index per queue. QueueCount 100 gives (100 + 63) /
            // 64 = 2 groups.
            dx = (queue.QueueCount + 63) / 64;
            context.Context.Dispatch(dx, 1, 1);
            
            context.CleanUpCS();
            // Must come after the dispatches so the freshly written buffer becomes ReadBuffer for
            // the next call.
            queue.Increment();
        }

        /// <summary>
        /// Same two passes as Apply, except the appended values come from an external position
        /// buffer instead of DataBuffer.
        /// </summary>
        public void ApplyCustom(RenderContext context, BufferQueue queue, IDxUnorderedResource positionBuffer) {
            shader.SelectTechnique("OffsetData");
            shader.SetBySemantic("DATABUFFER", queue.ReadBuffer.ShaderView);
            shader.SetBySemantic("RWDATABUFFER", queue.WriteBuffer.UnorderedView);
            shader.SetBySemantic("QUEUESIZE", queue.QueueSize);
            shader.SetBySemantic("QUEUECOUNT", queue.QueueCount);
            shader.ApplyPass(context, 0);
            int dx = (queue.QueueSize + 31) / 32;
            int dy = (queue.QueueCount + 7) / 8;
            context.Context.Dispatch(dx, dy, 1);

            shader.SelectTechnique("AppendData");
            // The cast throws InvalidCastException if the supplied resource is not also a shader
            // resource.
            shader.SetBySemantic("DATABUFFER", ((IDxShaderResource)positionBuffer).ShaderView);
            shader.ApplyPass(context, 0);
            dx = (queue.QueueCount + 63) / 64;
            context.Context.Dispatch(dx, 1, 1);

            context.CleanUpCS();
            queue.Increment();
        }

        /// <summary>
        /// Replaces the plain shift pass with the "AppendDataAge" technique, which also receives
        /// the position and age buffers. It then appends from the position buffer.
        /// </summary>
        public void ApplyCustomAge(RenderContext context, BufferQueue queue, IDxUnorderedResource positionBuffer, IDxShaderResource agebuffer) {
            shader.SelectTechnique("AppendDataAge");
            shader.SetBySemantic("POSITIONBUFFER", ((IDxShaderResource)positionBuffer).ShaderView);
            shader.SetBySemantic("AGEBUFFER", agebuffer.ShaderView);
            shader.SetBySemantic("DATABUFFER", queue.ReadBuffer.ShaderView);
            shader.SetBySemantic("RWDATABUFFER", queue.WriteBuffer.UnorderedView);
            shader.SetBySemantic("QUEUESIZE", queue.QueueSize);
            shader.SetBySemantic("QUEUECOUNT", queue.QueueCount);
            shader.ApplyPass(context, 0);
            int dx = (queue.QueueSize + 31) / 32;
            int dy = (queue.QueueCount + 7) / 8;
            context.Context.Dispatch(dx, dy, 1);

            // Reuses the RWDATABUFFER and queue constants bound for the "AppendDataAge" pass
            // above.
            shader.SelectTechnique("AppendData");
            shader.SetBySemantic("DATABUFFER", ((IDxShaderResource)positionBuffer).ShaderView);
            shader.ApplyPass(context, 0);
            dx = (queue.QueueCount + 63) / 64;
            context.Context.Dispatch(dx, 1, 1);

            context.CleanUpCS();
            queue.Increment();
        }
    }
}
