/*
 * Emits particles at positions read from a caller-supplied structured buffer, with velocities and
 * colours from optional buffers. The positions are moved by EmitterTransform. Emit picks a compute
 * shader by which optional attributes the particle store has and binds the particle attributes for
 * writing through the emitter context. It then binds the input buffers at slots 0 to 2, uploads
 * the emitter constants, dispatches, and reports a static element count back to the caller.
 * One-element default buffers stand in when no velocity or colour buffer is given.
 */
using SeldaVik.Core;
using SharpDX;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class BufferPositionEmitter : IParticleEmitter, System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        BufferEmitterShaders shaders;

        data bufferData;
        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// When set to PerSecond, the emit count is scaled by the frame's DeltaTime. Any other
        /// value emits the full count on each call.
        /// </summary>
        public EmitterRate Rate;
        public StructuredBufferReadView EmitPositionBuffer;
        public StructuredBufferReadView EmitVelocityBuffer;
        /// <summary>
        /// When null, every element of EmitPositionBuffer is emitted. When set, this count is
        /// emitted instead, before any PerSecond scaling.
        /// </summary>
        public int? EmitCount;
        public int EmitOffset;

        //optional
        public StructuredBufferReadView EmitColorBuffer;

        /// <summary>
        /// Each of these holds one element (zero velocity, white colour). Their counts are written
        /// as 1 so the shader always has something bound at slots 1 and 2.
        /// </summary>
        StructuredBufferReadView defaultVelocityBuffer;
        StructuredBufferReadView defaultEmitColorBuffer;

        public string Name => "Position Buffer";

        public Matrix EmitterTransform = Matrix.Identity;

        public Vector3 VelocityScale = Vector3.One;

        public bool Enabled = true;

        public BufferPositionEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferEmitterShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // The using block disposes the buffer object as soon as its read view is acquired. The
            // view is kept and is released in Dispose.
            using (var velocity = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(new Vector3[] { Vector3.Zero }))
            {
                this.defaultVelocityBuffer = velocity.AcquireReadView();
            }

            using (var color = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Color4>(new Color4[] { (Color4)Color.White }))
            {
                this.defaultEmitColorBuffer = color.AcquireReadView();
            }
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // With no position source or when disabled, nothing is bound or dispatched, and the
            // caller gets a did-not-run result.
            if (EmitPositionBuffer == null || !Enabled)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            var attributesOut = ParticleAttribute.Position |
                ParticleAttribute.Velocity;

            bool alsoEmitInitialPos = false;
            bool alsoEmitColor = false;

            // InitialPosition and Color are written only if the particle store has them. The two
            // flags choose between the shader variants further down.
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                attributesOut |= ParticleAttribute.InitialPosition;
                alsoEmitInitialPos = true;
            }

            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                attributesOut |= ParticleAttribute.Color;
                alsoEmitColor = true;
            }

            bufferData.EmitterTransform = Matrix.Transpose(EmitterTransform);
            // positionCount is always the buffer's full size, even when EmitCount overrides how
            // many particles are emitted.
            bufferData.EmitterCount = EmitCount.HasValue ? EmitCount.Value : EmitPositionBuffer.ElementCount;
            bufferData.positionCount = EmitPositionBuffer.ElementCount;
            bufferData.emitOffset = EmitOffset;
            // Set to 1 when the default one-element colour buffer will be bound.
            bufferData.colorCount = EmitColorBuffer != null ? EmitColorBuffer.ElementCount : 1;
            bufferData.VelocityScale = VelocityScale;

            if (Rate == EmitterRate.PerSecond)
            {
                float delta = emitterContext.DeltaTime;
                // The cast truncates. For example, 1000 per second at a DeltaTime of 0.016 gives
                // 16, and 50 per second gives 0 on that frame.
                bufferData.EmitterCount = (int)(bufferData.EmitterCount * delta);
            }

            if (alsoEmitColor)
            {
                //decide which shader to select for write
                graphicsContext.SetComputeState(shaders.GetPositionColorEmitter(alsoEmitInitialPos));
                if (EmitColorBuffer != null)
                {
                    // Colour input is bound at slot 2 only on the colour path. The position-only
                    // shader gets nothing there.
                    graphicsContext.ResourceBindings.AttachBufferReadView(EmitColorBuffer, 2, ResourceBindingStageFlags.Compute);
                }
                else
                {
                    graphicsContext.ResourceBindings.AttachBufferReadView(defaultEmitColorBuffer, 2, ResourceBindingStageFlags.Compute);
                }
            }
            else
            {
                //decide which shader to select for write
                graphicsContext.SetComputeState(shaders.GetPositionEmitter(alsoEmitInitialPos));
            }

            //bind resources now that we have the shader
            var bound = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributesOut, 0);

            //attach additional resources
            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);
            // velocityCount must be set before the constant-buffer upload just below, or the
            // shader would see the previous call's count.
            if (EmitVelocityBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(EmitVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.velocityCount = EmitVelocityBuffer.ElementCount;
            }
            else
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(defaultVelocityBuffer, 1, ResourceBindingStageFlags.Compute);
                bufferData.velocityCount = 1;
            }

            //update constants
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            // The thread count is the possibly rate-scaled EmitterCount, with 128 passed as the
            // group size. The same value is reported in the result below.
            graphicsContext.DispatchX(bufferData.EmitterCount, 128);

            //important, drop resources
            bound.Dispose();
            graphicsContext.ResourceBindings.AttachBufferReadView(EmitPositionBuffer, 0, ResourceBindingStageFlags.Compute);


            //terminate
            return ParticleEmitterResult.Static((uint)bufferData.EmitterCount, attributesOut);
        }

        /// <summary>
        /// The shader collection goes back to the factory, while the two default views and the
        /// constant buffer are disposed here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref defaultVelocityBuffer);
            Utilities.SafeDispose(ref defaultEmitColorBuffer);
            Utilities.SafeDispose(ref cbuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        #region structures

        /// <summary>
        /// Mirrors the shader's constant-buffer layout. VelocityScale (float3) and EmitterCount
        /// share one 16-byte register, so field order and types must match the HLSL side.
        /// </summary>
        unsafe struct data
        {
            public Matrix EmitterTransform;
            public Vector3 VelocityScale;

            public int EmitterCount;
            public int positionCount, velocityCount, colorCount, sizeCount, texCoordCount;

            public uint EmitterID;
            public int emitOffset;
        }

        #endregion
    }
}
