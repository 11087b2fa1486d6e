using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Defines the kind of result for a <see cref="ParticleEmitterResult"/> instance.
    /// </summary>
    public sealed class ParticleEmitterResult
    {
        /// <summary>
        /// Public unlike the other payload fields; it is only meaningful when ResultKind is Static.
        /// </summary>
        public StaticResult staticResult;
        private DidNotRunResult didNotRunResult;
        private UnorderedAccessViewResult uavResult;
        private BufferResult bufferResult;

        private ResultType resultType;
        /// <summary>
        /// Zero flags when built through DidNotRun.
        /// </summary>
        private ParticleAttribute writtenAttributes;

        public ResultType ResultKind => resultType;
        public ParticleAttribute WrittenAttributes => writtenAttributes;

        /// <summary>
        /// Private so that instances come only from the factory methods, which keep resultType and
        /// payload consistent.
        /// </summary>
        private ParticleEmitterResult() { }

        /// <summary>
        /// Returns a <see cref="ParticleEmitterResult"/> which represents a result
        /// in which no emitting was executed.
        /// </summary>
        /// <returns>New instance of <see cref="ParticleEmitterResult"/>.</returns>
        public static ParticleEmitterResult DidNotRun()
        {
            return new ParticleEmitterResult()
            {
                didNotRunResult = new DidNotRunResult(),
                resultType = ResultType.DidNotRun
            };
        }

        /// <summary>
        /// Returns an <see cref="ParticleEmitterResult"/> which represents a result
        /// that emitted with a static count.
        /// </summary>
        /// <param name="elementCount">Amount of created instances.</param>
        /// <param name="writtenAttributes"><see cref="Particles.ParticleAttribute"/> written
        /// through this operation.</param>
        /// <returns>New instance of <see cref="ParticleEmitterResult"/>.</returns>
        public static ParticleEmitterResult Static(uint elementCount, ParticleAttribute writtenAttributes)
        {
            return new ParticleEmitterResult()
            {
                staticResult = new StaticResult(elementCount),
                resultType = ResultType.Static,
                writtenAttributes = writtenAttributes
            };
        }

        /// <summary>
        /// Returns an <see cref="ParticleEmitterResult"/> which represents a result
        /// that emitted with writes dispatched into provided <paramref name="view"/>.
        /// </summary>
        /// <param name="view"><see cref="StructuredBufferWriteView"/> used to operate the dispatch.</param>
        /// <param name="writtenAttributes"><see cref="Particles.ParticleAttribute"/> written
        /// through this operation.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="view"/> is null.</exception>
        public static ParticleEmitterResult UnorderedView(StructuredBufferWriteView view, ParticleAttribute writtenAttributes)
        {
            if (view == null) throw new ArgumentNullException("view");
            return new ParticleEmitterResult()
            {
                uavResult = new UnorderedAccessViewResult(view),
                resultType = ResultType.UavCounter,
                writtenAttributes = writtenAttributes
            };
        }

        /// <summary>
        /// Returns an <see cref="ParticleEmitterResult"/> which represents a result
        /// that emitted with a static count comming from the provided <paramref name="buffer"/>.
        /// </summary>
        /// <param name="buffer">Static buffer containing the amount of instances emitted.</param>
        /// <param name="offset"><paramref name="buffer"/> offset in bytes.</param>
        /// <param name="writtenAttributes"><see cref="Particles.ParticleAttribute"/> written
        /// through this operation.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="buffer"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="offset"/> is a negative value.</exception>
        public static ParticleEmitterResult Buffer(SharpDX.Direct3D11.Buffer buffer, int offset, ParticleAttribute writtenAttributes)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            // Zero is accepted despite the message; only negative offsets are rejected.
            if (offset < 0) throw new ArgumentOutOfRangeException("offset", "offset must be greater than 0");
            return new ParticleEmitterResult()
            {
                bufferResult = new BufferResult(buffer, offset),
                resultType = ResultType.Buffer,
                writtenAttributes = writtenAttributes
            };
        }

        /// <summary>
        /// Dispatches to the one handler method that matches the payload set by the factory. An
        /// unlisted ResultType value falls through silently without calling the handler.
        /// </summary>
        internal void Handle(Direct3D11GraphicsContext context, IParticleEmitterResultHandler handler)
        {
            switch (resultType)
            {
                case ResultType.DidNotRun:
                    handler.HandleDidNotRun(context);
                    break;
                case ResultType.Static:
                    handler.HandleStaticResult(context, staticResult.ElementCount);
                    break;
                case ResultType.UavCounter:
                    handler.HandleUavResult(context, uavResult.UnorderedView);
                    break;
                case ResultType.Buffer:
                    handler.HandleBuffer(context, bufferResult.Buffer, bufferResult.Offset);
                    break;
            }
        }
        public sealed class DidNotRunResult
        {
        }
        public sealed class StaticResult
        {
            private readonly uint elementCount;

            public uint ElementCount => elementCount;

            public StaticResult(uint elementCount)
            {
                this.elementCount = elementCount;
            }
        }
        public sealed class UnorderedAccessViewResult
        {
            private readonly StructuredBufferWriteView view;

            public StructuredBufferWriteView UnorderedView => view;

            public UnorderedAccessViewResult(StructuredBufferWriteView view)
            {
                this.view = view;
            }
        }
        public sealed class BufferResult
        {
            private readonly SharpDX.Direct3D11.Buffer buffer;
            private readonly int offset;

            public SharpDX.Direct3D11.Buffer Buffer => buffer;

            public int Offset => offset;

            public BufferResult(SharpDX.Direct3D11.Buffer buffer, int offset)
            {
                this.buffer = buffer;
                this.offset = offset;
            }
        }

        /// <summary>
        /// Protype specifying the result of <see cref="ParticleEmitterResult"/> using the 
        /// current instance to perform the proper operations selected by each 
        /// enumeration individually.
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// Indicates that no emitting was executed.
            /// </summary>
            DidNotRun,
            /// <summary>
            /// Indicates that <see cref="ParticleEmitterResult.StaticResult"/>, e.g
            /// <see cref="ParticleEmitterResult.StaticResult.ElementCount"/> shall be emitted via 
            /// reading properly the resource views with specified starting position.
            /// </summary>
            Static,
            /// <summary>
            /// Indicates that an external unordered <see cref="StructuredBufferWriteView"/>
            /// shall be respected in order to draw vertices indirectly via the view's
            /// structure count.
            /// </summary>
            UavCounter,
            /// <summary>
            /// Static buffer must be bound via API calls in order to perform properly 
            /// the operations.
            /// </summary>
            Buffer
        }
    }
}
