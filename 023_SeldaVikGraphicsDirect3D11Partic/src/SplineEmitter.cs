/*
 * Emits particles from spline data on the GPU with a single compute dispatch. The constructor
 * builds a table of 65536 random floats once. Each Emit call uploads the caller-filled Data block
 * and binds the caller-assigned SplineBuffer and the random table as read views. It writes
 * Position and Velocity, plus whichever of Color, EmitterID and InitialPosition the particle
 * binder stores. The number of particles written comes from Data.ParticleEmitterCount.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SplineEmitter : IParticleEmitter, System.IDisposable
    {
        /// <summary>
        /// Constant-buffer layout for the compute shader; sequential layout keeps the declared
        /// order, so the fields must match the shader-side declaration in order and type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct data
        {
            public Matrix Transform;
            public Color4 BaseColor;
            public Vector3 VelocityScale;
            /// <summary>
            /// Particles written per Emit; used both as the dispatch size and as the count in the
            /// returned result.
            /// </summary>
            public int ParticleEmitterCount;
            public int EmitterID;
            public float minUV;
            public float inverseRangeUV;
            public int RandomOffset;
            /// <summary>
            /// Set once in the constructor to the length of the random table bound at read slot 1.
            /// </summary>
            public int RandomCount;
            // splines data
            public int SplineCount;
            public int ControlPointPerSpline;
        };

        #region Internals

        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Assigned by the caller; Emit does nothing while it is null, and Dispose does not release
        /// it.
        /// </summary>
        public StructuredBufferReadView SplineBuffer;
        // shaders
        SplineEmitterShaders shaders;
        // constant buffers
        DynamicConstantBuffer cbuffer;
        // random
        private const int UvCount = 65536;
        StructuredBufferReadView randomUvBufferView;

        #endregion
        /// <summary>
        /// Filled by the caller before Emit; only RandomCount is set here, and the whole struct is
        /// copied into the constant buffer on each call.
        /// </summary>
        public data Data;

        public string Name => "Spline";
        public bool Enabled = true;

        public SplineEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineEmitterShaders>();
            // constant buffers
            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            // random buffers
            var randomUv = RandomGenerator.GenerateFloat(UvCount, 0, 1f, 0.5f);
            // The using block disposes the buffer object once a read view is taken; Emit binds the
            // kept view and Dispose releases it.
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(randomUv, UvCount))
                randomUvBufferView = buffer.AcquireReadView();
            Data.RandomCount = UvCount;
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (SplineBuffer == null || !Enabled)
                return ParticleEmitterResult.DidNotRun();

            bool IsInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool IsColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            bool IsEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if (IsColor) attributes |= ParticleAttribute.Color;
            if (IsEmitterID) attributes |= ParticleAttribute.EmitterID;
            if (IsInitialPosition) attributes |= ParticleAttribute.InitialPosition;

            // The shader variant is picked from the same three flags that built the attribute
            // mask, so the mask and the variant agree.
            var shader = shaders.GetEmitter(IsInitialPosition, IsColor, IsEmitterID);
            graphicsContext.SetComputeState(shader);

            // bind write view
            var writeBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            // write constant buffer
            graphicsContext.WriteConstantBuffer(cbuffer, ref Data);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Attach read buffers
            graphicsContext.ResourceBindings.AttachBufferReadView(SplineBuffer, 0, ResourceBindingStageFlags.Compute);
            // Slot 0 holds the spline data and slot 1 the random table; detaching two slots from 0
            // after the dispatch clears both.
            graphicsContext.ResourceBindings.AttachBufferReadView(randomUvBufferView, 1, ResourceBindingStageFlags.Compute);

            int elementCount = Data.ParticleEmitterCount;
            // 128 is passed as the group size; with ParticleEmitterCount at 0 the returned count
            // is also 0.
            graphicsContext.DispatchX(elementCount, 128);

            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);

            // release write view
            writeBinder.Dispose();

            return ParticleEmitterResult.Static((uint)elementCount, attributes);
        }
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref randomUvBufferView);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
