using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    /// <summary>
    /// What a collider reads and writes: the particle data, the emit counts and the collision
    /// buffer (one entry a particle) that the integrator reads back.
    /// </summary>
    public class ParticleColliderContext
    {
        private readonly IParticleDataStore dataStore;
        private readonly IParticleCountManager countManager;
        private readonly IDxUnorderedResource collisionBuffer;

        public ParticleColliderContext(IParticleDataStore dataStore, IParticleCountManager countManager, IDxUnorderedResource collisionBuffer)
        {
            this.dataStore = dataStore;
            this.countManager = countManager;
            this.collisionBuffer = collisionBuffer;
        }

        /// <summary>
        /// Binds the collision buffer and the emit counts to a collider shader, and the positions
        /// and velocities it tests.
        /// </summary>
        public void AttachContext(ParticleEffectBinderCache particleBinder, ColliderShaderBinder colliderBinder)
        {
            this.AttachCollider(colliderBinder);
            particleBinder.BindForRead(this.dataStore, ParticleAttribute.Position | ParticleAttribute.Velocity);
        }

        public void AttachCollider(ColliderShaderBinder colliderBinder)
        {
            colliderBinder.Bind(this.collisionBuffer.UnorderedView, this.countManager.EmitDataBuffer);
        }

        public void DispatchAll(RenderContext context, int groupSize = 64)
        {
            this.countManager.DispatchAll(context, groupSize);
        }

        /// <summary>
        /// The variables of one shader that take the collision buffer and the emit counts.
        /// </summary>
        public class ColliderShaderBinder
        {
            private readonly EffectUnorderedAccessViewVariable collisionBufferVariable;
            private readonly EffectConstantBuffer emitDataVariable;

            public ColliderShaderBinder(EffectInstance effect)
            {
                this.collisionBufferVariable = effect.GetVariableBySemantic("RWCOLLISIONBUFFER").AsUnorderedAccessView();
                this.emitDataVariable = effect.Effect.GetConstantBufferByName("cbEmitData").AsConstantBuffer();
            }

            public void Bind(UnorderedAccessView collisionBuffer, Buffer emitData)
            {
                this.collisionBufferVariable.Set(collisionBuffer);
                this.emitDataVariable.SetConstantBuffer(emitData);
            }
        }
    }
}
