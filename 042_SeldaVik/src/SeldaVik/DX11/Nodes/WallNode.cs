/*
 * Wall node in Particles, Behaviours. It is an empty subclass of ParticleBehaviourNode closed over
 * Wall and Wall.WallProperties, so the base does all the work.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;
using EvveTo.Particles;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Wall", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.wall")]
    public class WallNode : ParticleBehaviourNode<Wall, Wall.WallProperties>
    {
    }
}
