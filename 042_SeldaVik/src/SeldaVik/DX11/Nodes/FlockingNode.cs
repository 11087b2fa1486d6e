/*
 * Flocking runs three compute passes (alignment, cohesion and separation) over the emitted
 * particles and writes into the particle system's force buffer. AssignContainer must run before
 * Apply. It registers the node as a particle behaviour, loads two effect variants (a plain one and
 * one that works with a linked-list grid), and creates six sight and weight parameters plus an
 * enabled toggle. On each Apply the effect variant is chosen from the grid hash type. Positions,
 * velocities, forces, the particle count and the parameters are then bound, and the three
 * techniques are dispatched in a fixed order with the same group count.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using FeralTic;
using FeralTic.DX11.Resources;
using FeralTic.Nodes.DX11;
using EvveTo.Particles;

using EvveTo;
using EvveTo.AssetCompiler;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;
using SeldaVik.DX11.Behaviours;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Flock", Category = "Particles", SubCategory="Behaviours" ,SystemName="flt.dx11.sg.particles.fx.flock")]
    public class FlockingNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        /// <summary>
        /// Taken from the container in AssignContainer; Apply uses its resource pool, so Apply
        /// before AssignContainer has no device to draw from.
        /// </summary>
        private FeralTic.DX11.RenderDevice device;
        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;
        private INodeParameter<float> aligns;
        private INodeParameter<float> alignw;

        private INodeParameter<float> cohs;
        private INodeParameter<float> cohw;

        private INodeParameter<float> seps;
        private INodeParameter<float> sepw;

        /// <summary>
        /// Effect used when the particle system has no linked-list grid; linkShader replaces it
        /// when one is present.
        /// </summary>
        private FeralTic.DX11.EffectInstance shader;
        private FeralTic.DX11.EffectInstance linkShader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.device = container.RenderDevice;

            this.shader = ShaderManager.Instance.GetShaderInstance( container.RenderDevice, "particles.compute.behaviours.Flock");
            this.linkShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.FlockLinkedList");

            this.aligns = container.CreateParameter<float>("Align Sight",1);
            this.alignw = container.CreateParameter<float>("Align Weight", 1);
            this.cohs = container.CreateParameter<float>("Cohesion Sight", 1);
            this.cohw = container.CreateParameter<float>("Cohesion Weight", 1);
            this.seps = container.CreateParameter<float>("Separate Sight", 1);
            // Separation weight starts at -1, while every other sight and weight starts at 1. The
            // value reaches the shader unchanged as SEPARATIONWEIGHT.
            this.sepw = container.CreateParameter<float>("Separate Weight",-1);
            this.enabled = container.PresetEnabledToggle(true);          
        }
        public void Dispose()
        {
        }
        public bool AllowInPlace
        {
            get { return true; }
        }
        public bool PreCollide
        {
            get { return true; }
        }
        float Pow(float p, int e)
        {
            return (float)Math.Pow(p, e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, EvveTo.Particles.ParticleSystem particles)
        {
            // When the node is disabled, nothing is locked or dispatched, and the force buffer
            // keeps whatever earlier behaviours wrote.
            if (!enabled.Value) return;

            // A pooled GPU-only structured buffer of one float per particle slot, sized by
            // capacity (ParticleCount) rather than EmittedCount. It stays locked until the end of
            // Apply.
            var densitytBuffer = device.ResourcePool.LockStructuredBuffer<float>(particles.ParticleCount,FeralTic.DX11.Resources.eDxBufferMode.OnlyGpuRW);

            // A grid hash of any other type, or none, falls back to the plain shader with no grid
            // bound.
            bool useLink = particles.GridHash != null && particles.GridHash is LinkedListNode;
            FeralTic.DX11.EffectInstance grad = (useLink) ? this.linkShader : this.shader;
            if (useLink)
            {
                LinkedListNode lnk = (LinkedListNode)particles.GridHash;
                // The grid's resources are bound into the chosen effect before the particle
                // buffers and parameters, so the same instance carries both into all three
                // techniques.
                lnk.ApplyGrid(grad);
            }
            grad.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
            grad.SetBySemantic("VELOCITYBUFFER", particles.VelocityBuffer.ShaderView);
            grad.SetBySemantic("RWFORCEBUFFER", particles.ForceBuffer.UnorderedView);
            grad.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);

            grad.SetBySemantic("ALIGNMENTSIGHT", aligns.Value);
            grad.SetBySemantic("ALIGNMENTWEIGHT", alignw.Value);
            grad.SetBySemantic("COHESIONSIGHT", cohs.Value);
            grad.SetBySemantic("COHESIONWEIGHT", cohw.Value);
            grad.SetBySemantic("SEPARATIONSIGHT", seps.Value);
            grad.SetBySemantic("SEPARATIONWEIGHT", sepw.Value);

            // One 64-thread group per 64 emitted particles, rounded up. For example, 100 emitted
            // gives (100+63)/64 = 2 groups, or 128 threads, and 0 emitted gives 0 groups.
            var gsize = (particles.EmittedCount + 63) / 64;

            // All three techniques share the semantics bound above. Each SelectTechnique is
            // followed by ApplyPass, so that its own pass is active before its Dispatch.
            grad.SelectTechnique("Align");
            grad.ApplyPass(context, 0);
            context.Context.Dispatch(gsize, 1, 1);

            grad.SelectTechnique("Cohesion");
            grad.ApplyPass(context, 0);
            context.Context.Dispatch(gsize, 1, 1);


            grad.SelectTechnique("Separation");
            grad.ApplyPass(context, 0);
            context.Context.Dispatch(gsize, 1, 1);

            // Compute bindings are cleared once, after the third dispatch, not between the passes.
            context.CleanUpCS();

            // Returns the pooled buffer so later locks can reuse it.
            densitytBuffer.UnLock();
        }

        private Func<bool> ja;
        public Func<bool> UpdateProperties
        {
            get
            {
              return   this.ja;
            }
            set
            {
                this.ja = value;
            }
        }

        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IShaderManager shaderManager)
        {
        }

    }
}
