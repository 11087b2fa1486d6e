/*
 * Emits particles on the GPU from caller-supplied buffers of positions, per-shape locations and
 * scales, plus optional velocities and colors, in one compute pass. The constructor acquires a
 * shader collection, a constant buffer, and one-element default velocity and color buffers. Emit
 * picks a shader from the attributes the binder offers, fills the constant data, binds inputs and
 * outputs, dispatches over the total particle count and then unbinds. Callers assign the public
 * buffer fields before calling Emit, and Dispose does not release those buffers.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class MultiBufferPositionEmitter : IParticleEmitter, System.IDisposable
    {
        private Direct3D11GraphicsDevice             graphicsDevice;
        private MultiBufferEmitterShaders            shaders;
        /// <summary>
        /// Holds the constant data; it is rebuilt on each Emit and then uploaded to cbuffer.
        /// </summary>
        private data                                 bufferData;

        private DynamicConstantBuffer                cbuffer;
        public StructuredBufferReadView              EmitPositionBuffer;
        public StructuredBufferReadView              EmitVelocityBuffer;
        /// <summary>
        /// When null, each location emits one particle per element of EmitPositionBuffer.
        /// </summary>
        public int?                                  EmitCount;
        public int                                   EmitOffset;
        public StructuredBufferReadView              EmitLocationBuffer;
        public StructuredBufferReadView              EmitScaleBuffer;
        public StructuredBufferReadView              EmitColorBuffer;

        /// <summary>
        /// These are bound in place of EmitVelocityBuffer and EmitColorBuffer when those are null,
        /// and hold a zero velocity and white respectively.
        /// </summary>
        private StructuredBufferReadView             defaultVelocityBuffer;
        private StructuredBufferReadView             defaultEmitColorBuffer;

        public string                                Name { get { return "Position Buffer"; } }

        public Matrix                                EmitterTransform = Matrix.Identity;
        public Vector3                               VelocityScale = Vector3.One;
        public bool                                  Enabled = true;

        public MultiBufferPositionEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MultiBufferEmitterShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // Only the read view is kept; the buffer object itself is disposed at the end of the
            // using statement.
            using(var tmp = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(new Vector3[]{ Vector3.Zero }))
                this.defaultVelocityBuffer = tmp.AcquireReadView();

            using (var tmp = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Color4>(new Color4[] { Color.White }))
                this.defaultEmitColorBuffer = tmp.AcquireReadView();

        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // The position and location buffers are checked here; EmitScaleBuffer is bound below
            // without a null test.
            if(this.EmitPositionBuffer == null || this.EmitLocationBuffer == null || !this.Enabled)
                return ParticleEmitterResult.DidNotRun();

            // Position and velocity are always written. The other attributes are added only when
            // the binder has them, and their flags also steer shader selection.
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            bool hasInitialPosition = false;
            bool hasColor = false;
            bool hasEmitterID = false;

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                attributes |= ParticleAttribute.InitialPosition;
                hasInitialPosition = true;
            }
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                attributes |= ParticleAttribute.Color;
                hasColor = true;
            }
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID))
            {
                attributes |= ParticleAttribute.EmitterID;
                hasEmitterID = true;
            }

            // The matrix is transposed into the upload copy on every call, so the public field
            // keeps the value the caller assigned.
            bufferData.EmitterTransform = Matrix.Transpose(this.EmitterTransform);
            // For example, with EmitCount null, 256 positions and 4 locations, each shape gets 256
            // particles and the total is 256 * 4 = 1024.
            bufferData.EmitterCountPerShape = this.EmitCount.HasValue ? this.EmitCount.Value : this.EmitPositionBuffer.ElementCount;
            bufferData.EmitterTotalCount = bufferData.EmitterCountPerShape * this.EmitLocationBuffer.ElementCount;
            bufferData.PositionCount = this.EmitPositionBuffer.ElementCount;
            bufferData.EmitterBufferOffset = this.EmitOffset;
            // A count of 1 matches the one-element white buffer that is bound when EmitColorBuffer
            // is null.
            bufferData.ColorCount = this.EmitColorBuffer != null ? this.EmitColorBuffer.ElementCount : 1;
            bufferData.VelocityScale = this.VelocityScale;
            bufferData.LocationCount = this.EmitLocationBuffer.ElementCount;
            

            if (hasColor)
            {
                // The first argument follows hasColor and the third is always false. Slot 2 then
                // receives either the caller's colors or the white default.
                graphicsContext.SetComputeState(this.shaders.GetPositionEmitter(true, hasInitialPosition, false, hasEmitterID));
                if(this.EmitColorBuffer != null)
                    graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitColorBuffer, 2, ResourceBindingStageFlags.Compute);
                else
                    graphicsContext.ResourceBindings.AttachBufferReadView(this.defaultEmitColorBuffer, 2, ResourceBindingStageFlags.Compute);
            }
            else
            {
                graphicsContext.SetComputeState(this.shaders.GetPositionEmitter(false, hasInitialPosition, false, hasEmitterID));
            }

            // Particle attribute buffers are bound for writing before the inputs, and the returned
            // binder is kept so they can be released after the dispatch.
            var binder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitLocationBuffer, 4, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitScaleBuffer, 5, ResourceBindingStageFlags.Compute);

            // VelocityCount must be set before the constant buffer write below; otherwise the
            // value left from the previous Emit would be uploaded.
            if (EmitVelocityBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.VelocityCount = this.EmitVelocityBuffer.ElementCount;
            }
            else
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(this.defaultVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.VelocityCount = 1;
            }
            
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);


            // Draw
            graphicsContext.DispatchX(bufferData.EmitterTotalCount, 128);

            
            // Releases the write bindings on the particle attributes once the dispatch has been
            // issued.
            binder.Dispose();

            // Reset
            graphicsContext.ResourceBindings.AttachBufferReadView(this.EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);
            // Clears the read views from slot 0 across the six slots 0 to 5 used above, including
            // slot 2 when colors were bound.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Compute);


            // Reports the total count and exactly the attributes that were written, so later
            // stages know which particle buffers hold data.
            return ParticleEmitterResult.Static((uint)bufferData.EmitterTotalCount, attributes);
        }

        /// <summary>
        /// Sequential layout keeps the field order for the constant buffer. The 64-byte matrix
        /// comes first, then VelocityScale and EmitterTotalCount fill one 16-byte row, then two
        /// rows of four ints follow, for 112 bytes in all.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct data
        {
            public Matrix EmitterTransform;
            public Vector3 VelocityScale;
            public int EmitterTotalCount;

            public int EmitterCountPerShape;
            public int LocationCount;
            public int PositionCount;
            public int VelocityCount;

            public int ColorCount;
            public int SizeCount;
            public int EmitterID;
            public int EmitterBufferOffset;
        }

        /// <summary>
        /// Only resources this emitter created are freed here. The shader collection goes back
        /// through the factory that created it.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.defaultVelocityBuffer);
            Utilities.SafeDispose(ref this.defaultEmitColorBuffer);
            Utilities.SafeDispose(ref this.cbuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
