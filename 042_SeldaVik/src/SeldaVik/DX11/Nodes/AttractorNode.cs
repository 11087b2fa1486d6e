/*
 * Exposes Attractor as a scene graph node under Particles, Behaviours. It declares no members, so
 * all setup comes from ParticleBehaviourNode closed over Attractor and
 * Attractor.AttractorProperties.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using EvveTo.Particles;
using FeralTic.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Attractor", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.attractor")]
    public class AttractorNode : ParticleBehaviourNode<Attractor, Attractor.AttractorProperties>
    {
    
    }
}
