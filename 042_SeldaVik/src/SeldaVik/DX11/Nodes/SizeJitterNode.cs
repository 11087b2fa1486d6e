/*
 * Binds SizeJitter and SizeJitter.SizeJitterProperties to the generic ParticleBehaviourNode and
 * registers the result as the SizeJitter node under Particles, Behaviours. No members are added.
 */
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
    [SceneGraphNode(Name = "SizeJitter", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sizejitter")]
    public class SizeJitterNode : ParticleBehaviourNode<SizeJitter, SizeJitter.SizeJitterProperties>
    {
    }
}
