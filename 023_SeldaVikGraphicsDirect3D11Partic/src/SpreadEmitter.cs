/*
 * Emits one particle per element of a caller-supplied position spread, taking velocity and
 * optional color from parallel spreads. Each spread lives in its own SpreadDynamicBuffer. The
 * property setters hand new spreads to those buffers, and Emit uploads them with Update before
 * binding positions at slot 0, velocities at slot 1 and colors at slot 2. The element count of
 * each spread goes into a small constant buffer. The position count sets both the dispatch size
 * and the reported particle count.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SpreadEmitter : IParticleEmitter, System.IDisposable
    {
        /// <summary>
        /// Mirrors the compute shader's constant buffer field by field, so order and types must
        /// stay matched.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct data
        {
            public int EmitterCount;
            public int positionCount;
            public int velocityCount;
            public int colorCount;
            public int sizeCount;
        };

        #region Internals

        Direct3D11GraphicsDevice graphicsDevice;

        SpreadDynamicBuffer<Vector3> positionBuffer;
        SpreadDynamicBuffer<Vector3> velocityBuffer;
        SpreadDynamicBuffer<Color4> colorBuffer;
        BufferEmitterShaders shaders;

        data bufferData;

        DynamicConstantBuffer cbuffer;

        #endregion
        /// <summary>
        /// Write-only: the setters pass the spread to the dynamic buffer, which Emit later uploads
        /// with Update.
        /// </summary>
        public Spread<Vector3> Position { set => positionBuffer.SetSpread(value); }
        public Spread<Vector3> Velocity { set => velocityBuffer.SetSpread(value); }
        public Spread<Color4> Color { set => colorBuffer.SetSpread(value); }

        public string Name => "Spread";
        public bool Enabled = true;

        public SpreadEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferEmitterShaders>();

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            positionBuffer = new SpreadDynamicBuffer<Vector3>(graphicsDevice);
            velocityBuffer = new SpreadDynamicBuffer<Vector3>(graphicsDevice);
            colorBuffer = new SpreadDynamicBuffer<Color4>(graphicsDevice);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Without positions there is nothing to emit, so an empty or unset position spread
            // skips the emitter entirely.
            if (positionBuffer.ElementCount == 0 || !Enabled)
                return ParticleEmitterResult.DidNotRun();

            // The position count drives emission: for example, 100 positions and 10 velocities
            // give EmitterCount 100 and velocityCount 10.
            bufferData.EmitterCount = positionBuffer.ElementCount;
            bufferData.positionCount = positionBuffer.ElementCount;
            bufferData.colorCount = colorBuffer.ElementCount;
            bufferData.velocityCount = velocityBuffer.ElementCount;

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            // InitialPosition is written only when the particle binder has that attribute; the
            // flag also picks the matching shader variant below.
            bool hasInitialPos = false;
            if (emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition))
            {
                attributes |= ParticleAttribute.InitialPosition;
                hasInitialPos = true;
            }

            // update shared buffers
            positionBuffer.Update(graphicsContext);
            velocityBuffer.Update(graphicsContext);

            // Color is written only when a color spread has been set and the binder stores color;
            // otherwise the position-only shader runs and no color is uploaded or bound.
            if (colorBuffer.InnerSpread != null && emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                attributes |= ParticleAttribute.Color;

                // get shader
                graphicsContext.SetComputeState(shaders.GetPositionColorEmitter(hasInitialPos));

                // update shared buffers
                colorBuffer.Update(graphicsContext);
                // attach buffers
                graphicsContext.ResourceBindings.AttachBufferReadView(colorBuffer.ReadView, 2, ResourceBindingStageFlags.Compute);
            }
            else
            {
                // get shader
                graphicsContext.SetComputeState(shaders.GetPositionEmitter(hasInitialPos));
            }

            // bind write view
            var writeBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            // write constant buffer
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Attach read buffers
            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Slots 0 and 1 feed position and velocity; color, when used, was already bound at
            // slot 2 above.
            graphicsContext.ResourceBindings.AttachBufferReadView(velocityBuffer.ReadView, 1, ResourceBindingStageFlags.Compute);

            // Emit count seems to be of no use here ... just take the other counts. Since the buffers are short, the shader stops at the first
            graphicsContext.DispatchX(bufferData.EmitterCount, 128);

            // release write view
            writeBinder.Dispose();

            // Reports a fixed count equal to the number of positions, together with the attributes
            // actually written.
            return ParticleEmitterResult.Static((uint)bufferData.EmitterCount, attributes);
        }
        /// <summary>
        /// Releases the constant buffer and the three dynamic buffers it created; spreads passed
        /// through the setters are not disposed here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);

            SeldaVik.Core.Utilities.SafeDispose(ref positionBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref velocityBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
