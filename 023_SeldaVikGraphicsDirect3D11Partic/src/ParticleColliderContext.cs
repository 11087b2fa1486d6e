/*
 * Owns a collision buffer of five floats (20 bytes) per particle and an 8-byte settings constant
 * buffer. SetSettings writes the settings and binds them at constant slot 4. DispatchAll binds
 * position and velocity for read and the collision buffer as compute UAV 7, then dispatches over
 * all particles through the count handler. DispatchForIntegration binds only the UAV and leaves
 * read bindings to the caller, and ReadView exposes the results to later passes.
 */
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticleColliderContext : IParticleColliderContext
    {
        private readonly IParticleCountHandler particleCountHandler;
        private readonly ParticlesResourceBinder resourceBinder;
        private StructuredBufferReadView collisionBufferReadView;
        private StructuredBufferWriteView collisionBufferWriteView;
        private DynamicConstantBuffer colliderBuffer;

        public ParticleColliderContext(
            Direct3D11GraphicsDevice graphicsDevice,
            int maxParticles,
            IParticleCountHandler particleCountHandler,
            ParticlesResourceBinder resourceBinder)
        {
            this.particleCountHandler = particleCountHandler;
            this.resourceBinder = resourceBinder;


            // Only the two views are kept; the buffer object itself is disposed when the using
            // block ends.
            using (var collisionBuffer =
                graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(
                maxParticles,
                5 * sizeof(float)))
            {
                this.collisionBufferReadView = collisionBuffer.AcquireReadView();
                this.collisionBufferWriteView = collisionBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            }
            // Sized for ColliderSettings: one float and one int, 8 bytes.
            this.colliderBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(sizeof(float) + sizeof(int));
        }

        public StructuredBufferReadView ReadView => this.collisionBufferReadView;

        public ParticlesResourceBinder ResourceBinder => this.resourceBinder;

        /// <summary>
        /// Field order must match the shader's layout and the 8-byte size above.
        /// </summary>
        private struct ColliderSettings
        {
            public float deltaTime;
            public int MaxMarchIterations;
        }

        public void SetSettings(Direct3D11GraphicsContext graphicsContext, float deltaTime, int maxMarchIterations)
        {
            ColliderSettings settings = new ColliderSettings();
            settings.deltaTime = deltaTime;
            settings.MaxMarchIterations = maxMarchIterations;

            graphicsContext.WriteConstantBuffer(this.colliderBuffer, ref settings);

            graphicsContext.ResourceBindings.AttachConstantBuffer(
                this.colliderBuffer,
                4,
                ResourceBindingStageFlags.All);
        }

        public void DispatchAll(Direct3D11GraphicsContext graphicsContext)
        {
            // Read bindings start at slot 0 and are released after the dispatch; UAV 7 is freed
            // before that.
            var readBinderResult = this.resourceBinder.BindForRead(graphicsContext, ParticleAttribute.Position | ParticleAttribute.Velocity, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(this.collisionBufferWriteView, 7, -1);

            this.particleCountHandler.DispatchAll(graphicsContext);

            graphicsContext.ResourceBindings.DetachWriteViewCompute(7);
            readBinderResult.Dispose();
        }

        public void DispatchForIntegration(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings
                .AttachBufferWriteViewCompute(this.collisionBufferWriteView, 7, -1);
            this.particleCountHandler.DispatchAll(graphicsContext);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(7);
        }

        /// <summary>
        /// The binder and the count handler are passed in and are not disposed here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.collisionBufferWriteView);
            Utilities.SafeDispose(ref this.collisionBufferReadView);
            Utilities.SafeDispose(ref this.colliderBuffer);
        }
    }
}
