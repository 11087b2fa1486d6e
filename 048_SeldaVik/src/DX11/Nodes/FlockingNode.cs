/*
 * Adds flocking forces to a particle system as a force-accumulating behaviour that runs on the
 * GPU. AssignContainer registers the node, loads two compute effects and creates a sight and a
 * weight parameter for each of alignment, cohesion and separation. Apply then chooses the
 * linked-list effect when the particle context carries a linked-list grid hash, and the plain
 * effect otherwise. It binds velocity for reading and force for writing, and runs the Align,
 * Cohesion and Separation techniques in that order over every particle.
 */
using System;
using System.ComponentModel;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;

using EvveTo;
using EvveTo.Particles;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Flock", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.flock")]

    public class FlockingNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private RenderDevice device;
        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;

        private INodeParameter<float> aligns;
        private INodeParameter<float> alignw;

        private INodeParameter<float> cohs;
        private INodeParameter<float> cohw;

        private INodeParameter<float> seps;
        private INodeParameter<float> sepw;

        private EffectInstance shader;
        private EffectInstance linkShader;

        /// <summary>
        /// Must run before Apply, because it fills every parameter and effect field that Apply
        /// reads. It also binds this object as the container's particle behaviour.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;

            shader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.Flock");
            linkShader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.FlockLinkedList");

            aligns = this.container.CreateParameter("Align Sight", 1f);
            alignw = this.container.CreateParameter("Align Weight", 1f);
            cohs = this.container.CreateParameter("Cohesion Sight", 1f);
            cohw = this.container.CreateParameter("Cohesion Weight", 1f);
            seps = this.container.CreateParameter("Separate Sight", 1f);
            // Separation is the one weight with a negative default of -1; the other five
            // parameters all start at 1.
            sepw = this.container.CreateParameter("Separate Weight", -1f);
            enabled = this.container.PresetEnabledToggle(true);
        }

        public void Dispose()
        {
        }

        public BehaviourMode Mode
        {
            get
            {
                // Reported as a force accumulator, which matches Apply writing into the Force
                // attribute rather than into Position or Velocity.
                return BehaviourMode.ForceAccumulator;
            }
        }

        private float Pow(float p, int e)
        {
            return (float)Math.Pow(p , e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext  particles)
        {
            if (!enabled.Value)
                return;

            // Any other grid hash type, or no grid hash at all, falls back to the plain effect,
            // and no grid data is bound.
            bool useLinkedList = particles.GridHash != null && ( particles.GridHash is LinkedListNode);
            var shdr = useLinkedList ? linkShader : shader;

            //apply neighbobord aware stuff
            if (useLinkedList)
                (particles.GridHash as LinkedListNode).ApplyGrid(shdr);
            
            particles.ApplyCountBuffer(shdr);

            particles.BindForRead(shdr, ParticleAttribute.Velocity);
            particles.BindForWrite (shdr, ParticleAttribute.Force);

            // All six values are pushed on every Apply call, so a parameter edit takes effect on
            // the next call without reloading the effect.
            shdr.SetBySemantic("ALIGNMENTSIGHT", aligns.Value);
            shdr.SetBySemantic("ALIGNMENTWEIGHT", alignw.Value);

            shdr.SetBySemantic("COHESIONSIGHT", cohs.Value);
            shdr.SetBySemantic("COHESIONWEIGHT", cohw.Value);

            shdr.SetBySemantic("SEPARATIONSIGHT", seps.Value);
            shdr.SetBySemantic("SEPARATIONWEIGHT", sepw.Value);

            // The three techniques share the bindings made above, and each dispatches over all
            // particles in groups of 64. CleanUpCS runs only once, after the last pass, so no
            // binding is dropped between them.
            shdr.SelectTechnique("Align");
            shdr.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);

            shdr.SelectTechnique("Cohesion");
            shdr.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);

            shdr.SelectTechnique("Separation");
            shdr.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        #region IFxComponent Members
        public System.Func<bool> UpdateProperties { get; set; }
        /// <summary>
        /// Left empty because AssignContainer does all of the setup.
        /// </summary>
        public void Initialize(RenderDevice device, IEffectManager shaderManager) {  }
        #endregion
    }
}
