/*
 * Point generator node that closes PointGeneratorNode over RandomGenerator2d and its PropertyBag,
 * registered as Random2d; all behaviour comes from the base.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Random2d", Category = "Generator", SubCategory = "Point", SystemName = "flt.dx11.sg.pointgenerator.random2d")]
    public class RandomGeneratorNode : PointGeneratorNode<SeldaVik.Core.DX11.Rendering.RandomGenerator2d, SeldaVik.Core.DX11.Rendering.RandomGenerator2d.PropertyBag>
    {
    }
}
