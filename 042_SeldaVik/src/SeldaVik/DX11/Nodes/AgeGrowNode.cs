/*
 * Registers the AgeGrow scene graph node under Particles, Behaviours. It passes ParticleAgeGrow
 * and its properties type to ParticleBehaviourNode, and its empty body adds nothing to that base.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.DX11.SceneGraph;
using EvveTo.Particles;
using FeralTic.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "AgeGrow", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.agegrow")]
    public class AgeGrowNode : ParticleBehaviourNode<ParticleAgeGrow, ParticleAgeGrow.ParticleAgeGrowProperties>
    {
    }
}
