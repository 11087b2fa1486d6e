/*
 * Describes how an emitter reports what it emitted: it did not run, it has a count known on the
 * CPU, it has a UAV whose hidden counter holds the count, or it has a 32-bit value at a byte
 * offset in a buffer. Each factory fills exactly one payload and sets resultType to match. Handle
 * switches on that tag and makes exactly one matching handler call. The private constructor means
 * only the factories create instances.
 */
using System;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace EvveTo.Particles
{
    public class ParticleEmitterResult
    {
        private StaticResult staticResult;
        private DidNotRunResult didNotRunResult;
        private UnorderedAccessViewResult uavResult;
        private BufferResult bufferResult;

        private ResultType resultType;

        private ParticleEmitterResult()
        {
            
        }

        public static ParticleEmitterResult DidNotRun()
        {
            var emitResult = new ParticleEmitterResult();
            emitResult.didNotRunResult = new DidNotRunResult();
            emitResult.resultType = ResultType.DidNotRun;
            return emitResult;
        }

        public static ParticleEmitterResult Static(uint elementCount)
        {
            var emitResult = new ParticleEmitterResult();
            emitResult.staticResult = new StaticResult(elementCount);
            emitResult.resultType = ResultType.Static;
            return emitResult;
        }

        /// <summary>
        /// A null view is rejected here, so the handler never receives one.
        /// </summary>
        public static ParticleEmitterResult UnorderedView(UnorderedAccessView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            var emitResult = new ParticleEmitterResult();
            emitResult.uavResult = new UnorderedAccessViewResult(view);
            emitResult.resultType = ResultType.Uav;
            return emitResult;
        }

        /// <summary>
        /// Negative offsets are rejected and 0 is accepted; the handler reads 4 bytes starting at
        /// the offset.
        /// </summary>
        public static ParticleEmitterResult Buffer(Buffer buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "offset must be greater than 0");
            }

            var emitResult = new ParticleEmitterResult();
            emitResult.bufferResult = new BufferResult(buffer, offset);
            emitResult.resultType = ResultType.Buffer;
            return emitResult;
        }

        /// <summary>
        /// A tag outside the four cases calls nothing.
        /// </summary>
        internal void Handle(RenderContext context, IParticleEmitterResultHandler handler)
        {
            switch (resultType)
            {
                case ResultType.DidNotRun:
                    handler.HandleDidNotRun(context);
                    break;
                case ResultType.Static:
                    handler.HandleStaticResult(context, staticResult.ElementCount);
                    break;
                case ResultType.Uav:
                    handler.HandleUavResult(context, uavResult.UnorderedView);
                    break;
                case ResultType.Buffer:
                    handler.HandleBuffer(context, bufferResult.Buffer, bufferResult.Offset);
                    break;
            }
        }

        public enum ResultType
        {
            DidNotRun,
            Static,
            Uav,
            Buffer
        }

        /// <summary>
        /// Carries no data; only its tag matters to Handle.
        /// </summary>
        public sealed class DidNotRunResult
        {
            public DidNotRunResult()
            {
                
            }
        }

        public sealed class StaticResult
        {
            private readonly uint elementCount;

            public uint ElementCount
            {
                get { return elementCount; }
            }

            public StaticResult(uint elementCount)
            {
                this.elementCount = elementCount;
            }
        }

        public sealed class UnorderedAccessViewResult
        {
            private readonly UnorderedAccessView view;

            public UnorderedAccessView UnorderedView
            {
                get { return view; }
            }

            public UnorderedAccessViewResult(UnorderedAccessView view)
            {
                this.view = view;
            }
        }

        public sealed class BufferResult
        {
            private readonly Buffer buffer;
            private readonly int offset;

            public Buffer Buffer
            {
                get { return buffer; }
            }

            public int Offset
            {
                get { return offset; }
            }

            public BufferResult(Buffer buffer, int offset)
            {
                this.buffer = buffer;
                this.offset = offset;
            }
        }
    }
}
