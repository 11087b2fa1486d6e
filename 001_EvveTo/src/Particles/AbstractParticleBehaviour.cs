/*
 * Base for GPU particle behaviours that each run one compute effect over the particle buffers.
 * Initialize loads the effect named by ShaderName from the particles.compute.behaviours group.
 * When the subclass reports selection support, it also loads a second build of the same effect
 * compiled with PARTICLE_USE_SELECTION set to 1. Apply picks the plain or selection instance, its
 * pass and its binder cache according to whether the context has a selector, then hands them to
 * the subclass's DoApply. Initialize must run before Apply, and Dispose releases both instances
 * before calling OnDispose.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public abstract class AbstractParticleBehaviour<T> : IParticleBehaviourObject<T>, IDisposable where T : ParticleBehaviourProperties
    {
        /// <summary>
        /// Stored by Initialize before OnInitialize runs, so subclasses can create GPU resources
        /// from it there.
        /// </summary>
        protected RenderDevice device;
        EffectInstance ShaderInstance;
        /// <summary>
        /// Stays null unless HasSelectionSupport was true when Initialize ran.
        /// </summary>
        EffectInstance SelectionShaderInstance;
        SharpDX.Direct3D11.EffectPass shaderInstancePass;
        SharpDX.Direct3D11.EffectPass selectionShaderInstancePass;

        abstract protected string ShaderName
        {
            get;
        }
        public abstract BehaviourMode Mode { get; }

        public abstract bool AllowRotate
        {
            get;
        }
        public T Properties { get; set; }

        public Func<bool> UpdateProperties { get;set; }
        /// <summary>
        /// Reassigned by every Apply to pass 0 of the instance DoApply receives, so a subclass can
        /// apply it without checking for a selector itself.
        /// </summary>
        protected SharpDX.Direct3D11.EffectPass DefaultPass
        {
            get;
            private set;
        }
        protected virtual void OnInitialize()
        {
        }
        protected virtual void OnDispose()
        {

        }
        /// <summary>
        /// Subclasses return true to get the selection build; while it is false, Apply skips every
        /// context that carries a selector.
        /// </summary>
        protected virtual bool HasSelectionSupport
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// True only when both the subclass and the current Properties allow rotation; with
        /// AllowRotate false the result is false whatever Properties.AllowRotate holds.
        /// </summary>
        protected bool Rotate
        {
            get
            {
                if (this.AllowRotate)
                {
                    return this.Properties.AllowRotate;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Lets a subclass build its own variable lookup once from the plain instance; this only
        /// works after Initialize has set ShaderInstance.
        /// </summary>
        protected TCache GetCache<TCache>(Func<EffectInstance, TCache> cacheBuilder)
        {
            return cacheBuilder(ShaderInstance);
        }
        /// <summary>
        /// Same as GetCache but for the selection instance, which is null when selection support is
        /// off.
        /// </summary>
        protected TCache GetSelectionCache<TCache>(Func<EffectInstance, TCache> cacheBuilder)
        {
            return cacheBuilder(SelectionShaderInstance);
        }
        public void Initialize(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            ShaderElement element = new ShaderElement("particles.compute.behaviours", this.ShaderName);
            this.ShaderInstance = shaderManager.GetInstance(this.device, element);

            // Each instance gets its own binder cache, because variable handles belong to one
            // effect instance.
            particleVariableCache = new ParticleEffectBinderCache(this.ShaderInstance);

            this.shaderInstancePass = this.ShaderInstance.GetPass(0);

            if (this.HasSelectionSupport)
            {
                ShaderMacro[] macros = new ShaderMacro[]
                {
                    new ShaderMacro("PARTICLE_USE_SELECTION","1")
                };

                element = new ShaderElement("particles.compute.behaviours", this.ShaderName, macros);
                this.SelectionShaderInstance = shaderManager.GetInstance(this.device, element);
                particleSelectionVariableCache = new ParticleEffectBinderCache(this.SelectionShaderInstance);
                this.selectionShaderInstancePass = this.SelectionShaderInstance.GetPass(0);

            }

            // Called last so overrides can use device, both instances and the cache helpers.
            OnInitialize();
        }

        ParticleEffectBinderCache particleVariableCache;
        ParticleEffectBinderCache particleSelectionVariableCache;
        
        protected abstract void DoApply(RenderContext context, ParticleBehaviourContext behaviourContext, EffectInstance shader, ParticleEffectBinderCache bindCache);
        public void Apply(RenderContext context, ParticleBehaviourContext behaviourContext)
        {
            // A selector needs the selection build; without that build the behaviour is skipped
            // for this context.
            if(behaviourContext.HasSelector && !this.HasSelectionSupport)
                return;


            // Set before DoApply so subclasses that apply DefaultPass get the pass that matches
            // the instance and cache passed in.
            DefaultPass = behaviourContext.HasSelector ? selectionShaderInstancePass : shaderInstancePass;

            DoApply(
                context,
                behaviourContext,
                behaviourContext.HasSelector ? this.SelectionShaderInstance : this.ShaderInstance,
                behaviourContext.HasSelector ? particleSelectionVariableCache : this.particleVariableCache
                );
        }
        public void Dispose()
        {
            // The null checks and clearing let Dispose run more than once without disposing an
            // instance twice.
            if (this.ShaderInstance != null)
            {
                this.ShaderInstance.Dispose();
                this.ShaderInstance = null;
            }
            if (this.SelectionShaderInstance != null)
            {
                this.SelectionShaderInstance.Dispose();
                this.SelectionShaderInstance = null;
            }

            OnDispose();
        }


    }

}
