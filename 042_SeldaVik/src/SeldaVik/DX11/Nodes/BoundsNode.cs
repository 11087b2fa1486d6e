/*
 * Makes Bounds available as the Bounds node in the Particles, Behaviours category. Its empty body
 * leaves all work to the generic base, closed over Bounds and BoundsProperties.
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
    [SceneGraphNode(Name = "Bounds", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.bounds")]
    public class BoundsNode : ParticleBehaviourNode<Bounds, Bounds.BoundsProperties>
    {
    
    }

}
