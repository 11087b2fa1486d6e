/*
 * Base for GPU particle colliders. Initialize stores the device, fetches a shader instance named
 * by the subclass from the "particles.compute.colliders" group, and then runs the OnInitialize
 * hook, so subclasses can build variable caches from ShaderInstance in that hook but not earlier.
 * Apply runs the subclass's ApplyCollider only while Properties.Enabled is true. Dispose releases
 * the shader instance before calling OnDispose.
 */
using FeralTic.DX11;
using SharpDX.Direct3D11;
using System;
using System.Xml.Serialization;

namespace EvveTo.Particles
{
    public abstract class AbstractParticleCollider<T> : IParticleColliderObject where T : ParticleColliderProperties
    {
        protected FeralTic.DX11.RenderDevice device;

        protected EffectInstance ShaderInstance { get; private set; }

        protected abstract string ShaderName { get; }
        
        public T Properties { get; set; }
        
        public Func<bool> UpdateProperties { get; set; }

        public abstract eParticleColliderType ColliderType { get; }

        public void Initialize(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;

            var element = new ShaderElement("particles.compute.colliders", this.ShaderName);

            ShaderInstance = shaderManager.GetInstance(this.device, element);

            this.OnInitialize();
        }

        protected virtual void OnInitialize()
        { }

        /// <summary>
        /// Properties must be assigned before Apply is called; a disabled collider returns without
        /// touching the context.
        /// </summary>
        public void Apply(RenderContext context, ParticleColliderContext colliderContext)
        {
            if (this.Properties.Enabled)
            {
                this.ApplyCollider(context, colliderContext);
            }
        }

        /// <summary>
        /// Subclasses bind their own variables and dispatch here. The enabled check has already
        /// been made by Apply.
        /// </summary>
        protected abstract void ApplyCollider(RenderContext context, ParticleColliderContext colliderContext);
        
        public void Dispose()
        {
            ShaderInstance?.Dispose();
             
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
