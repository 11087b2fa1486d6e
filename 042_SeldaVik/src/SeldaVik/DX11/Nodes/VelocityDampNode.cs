/*
 * Registers VelocityDamp under a system name ending in fx.damping. The empty class passes
 * VelocityDamp and VelocityDampProperties to ParticleBehaviourNode, which supplies all of the
 * node's members.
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
    [SceneGraphNode(Name = "VelocityDamp", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.damping")]
    public class VelocityDampNode : ParticleBehaviourNode<VelocityDamp, VelocityDamp.VelocityDampProperties>
    {
    }
}
