/*
 * Runs a single-thread compute dispatch that fills a raw buffer from a maximum emit count, an emit
 * coverage and a thread group size. The three values are passed to the shader through a constant
 * buffer at slot 0.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class EmitterCountBuilder
        : IDisposable
    {
        DynamicConstantBuffer constantBuffer;

        cbData data;

        public EmitterCountBuilder(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
        }

        /// <summary>
        /// The shader that produces the result is whatever compute state the caller set beforehand,
        /// since none is set here.
        /// </summary>
        public void Apply(Direct3D11GraphicsContext graphicsContext, uint maxEmitCount, float emitCoverage, uint groupSize, RawBufferWriteView writeView)
        {
            data.EmitCoverage = emitCoverage;
            data.maxEmitCount = maxEmitCount;
            data.ThreadGroupSize = groupSize;

            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0);
            graphicsContext.DispatchX(1, 1);
            // Unbinds the write view right after the dispatch, so the same buffer can next be
            // bound for reading, which Direct3D 11 does not allow while it is still bound for
            // writing.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
        }

        ///<summary>Data used to  generate Emit Count</summary>
        public struct cbData
        {
            /// <summary>Max particles of emitter</summary>
            public uint maxEmitCount;
            /// <summary>Range from 0 to 1, particle to emit</summary>
            public float EmitCoverage;
            /// <summary>Group thread size</summary>
            public uint ThreadGroupSize;
        }
    }
}
