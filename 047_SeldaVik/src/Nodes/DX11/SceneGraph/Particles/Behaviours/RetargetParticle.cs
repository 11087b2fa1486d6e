/*
 * Scene graph node that runs the ResetOrigin behaviour against another particle system. A
 * GenericHandler tracks a connected IParticleSystemObject. Each update points the behaviour's
 * TargetBuffer at that system's InitialPosition shader view.
 */
using EvveTo.Particles;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Particles.Behaviours
{
    [SceneGraphNode(Name = "RetargetParticle", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.retargetparticle")]
    public class RetargetParticle : AbstractParticleBehaviourNode<ResetOrigin>
    {
        GenericHandler<IParticleSystemObject> other;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            Behaviour = new ResetOrigin();
            Behaviour.Initialize(device, SeldaVik.DX11.EffectManager.Instance);
            // This handler replaces the AddHandler and sink events the curve nodes use;
            // HasInterface reports whether a particle system is connected.
            other = new GenericHandler<IParticleSystemObject>(Container, null);
            Container.RegisterProperties(Behaviour.Properties);
            Behaviour.UpdateProperties = () => {
                if(other.HasInterface)
                {
                    try
                    {
                        // If this throws, the exception is discarded and TargetBuffer keeps its
                        // previous value, but Enabled is still returned.
                        Behaviour.TargetBuffer = other.Interface.Particles.ParticleData.GetShaderView(ParticleAttribute.InitialPosition);
                    }
                    catch 
                    {
                        
                    }
                    return Behaviour.Properties.Enabled ;
                }
                else
                    return false;
            };
        }
    }
}
