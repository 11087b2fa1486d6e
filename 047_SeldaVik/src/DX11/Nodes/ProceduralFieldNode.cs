/*
 * Particle behaviour that adds forces from a user-supplied field sub-shader. AssignContainer binds
 * the node as its own IParticleBehaviourObject, creates the Enabled toggle and initializes a
 * SubShaderHost, whose ShaderCompiled event stores the effect instance. Each Apply, when enabled
 * and with both a compiled shader and a connected sub-shader, dispatches the ApplyAccumulate
 * technique over the particles to write their forces.
 */
using EvveTo.Particles;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using System;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "ProceduralForceField", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.procfield")]
    public class ProceduralFieldNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private SeldaVik.API.DX11.ISceneGraphNodeContainer container;
        private SeldaVik.API.INodeParameter<bool> enabled;

        private FeralTic.DX11.EffectInstance shader;

        private SeldaVik.Patches.DX11.SubShaderHost subShaderHost = new SeldaVik.Patches.DX11.SubShaderHost();

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.enabled = this.container.PresetEnabledToggle(true);

            subShaderHost.Initialize(container, "particles.compute.behaviours.ProceduralField", "ProceduralField.fx", "field", false);

            subShaderHost.ShaderCompiled += subShaderHost_ShaderCompiled;
        }

        void subShaderHost_ShaderCompiled(FeralTic.DX11.EffectInstance instance)
        {
            this.shader = instance;
        }

        public void Dispose()
        {
            if (shader != null)
            {
                shader.Dispose();
                // Nulled after disposal so a second Dispose does nothing and Apply stops using the
                // released effect.
                shader = null;
            }
        }

        #region IParticleBehaviourObject
        /// <summary>
        /// Reported as a force accumulator, matching Apply, which reads only Position and writes
        /// the Force attribute.
        /// </summary>
        public BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        public void Apply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles)
        {
            if (!enabled.Value)
            {
                return;
            }

            if (shader != null && subShaderHost.IsConnected)
            {
                shader.SelectTechnique("ApplyAccumulate");

                // The count buffer, Position for reading and Force for writing are bound before
                // the sub-shader variables and the pass are applied; DispatchAll then runs the
                // shader and CleanUpCS resets compute state.
                particles.ApplyCountBuffer(shader);
                particles.BindForRead(shader, ParticleAttribute.Position);
                particles.BindForWrite(shader, ParticleAttribute.Force);

                shader.SetBySemantic("DELTATIME", particles.DeltaTime);

                subShaderHost.Apply();

                shader.ApplyPass(container.RenderContext, 0);
                particles.DispatchAll(context);

                container.RenderContext.CleanUpCS();
            }
        }

        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IEffectManager shaderManager)
        {
            
        }

        public Func<bool> UpdateProperties
        {
            get;
            set;
        }
        #endregion
    }
}
