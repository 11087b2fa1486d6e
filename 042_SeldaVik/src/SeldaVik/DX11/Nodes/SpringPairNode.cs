/*
 * Registers SpringPair as a Particles, Behaviours node. With an empty body it relies wholly on
 * ParticleBehaviourNode and the nested properties class.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using EvveTo.Particles;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SpringPair", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.springpair")]
    public class SpringPairNode : ParticleBehaviourNode<SpringPair, SpringPair.SpringOriginProperties>
    {
    }
}
