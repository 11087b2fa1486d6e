/*
 * Gravity scene graph node in the Particles, Behaviours category, with no members of its own.
 * ParticleBehaviourNode, given Gravity and its properties type, does all the work.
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
    [SceneGraphNode(Name = "Gravity", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.gravity")]
    public class GravityNode : ParticleBehaviourNode<Gravity, Gravity.GravityProperties>
    {

    }
}
