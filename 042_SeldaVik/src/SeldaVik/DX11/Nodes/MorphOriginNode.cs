/*
 * Registers MorphOrigin as a scene graph node; its system name ends in fx.origin rather than the
 * class name. The empty class defers everything to ParticleBehaviourNode.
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
    [SceneGraphNode(Name = "MorphOrigin", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.origin")]
    public class MorphOriginNode : ParticleBehaviourNode<MorphOrigin, MorphOrigin.MorphOriginProperties>
    {
    }
}
