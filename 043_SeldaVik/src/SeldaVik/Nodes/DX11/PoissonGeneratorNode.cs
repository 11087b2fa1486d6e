/*
 * Point generator node that closes PointGeneratorNode over PoissonCircleGenerator2d and its
 * PropertyBag, registered as PoissonCircle; all behaviour comes from the base.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "PoissonCircle", Category = "Generator", SubCategory = "Point", SystemName = "flt.dx11.sg.pointgenerator.poisson2d")]
    public class PoissonGeneratorNode : PointGeneratorNode<SeldaVik.Core.DX11.Rendering.PoissonCircleGenerator2d, SeldaVik.Core.DX11.Rendering.PoissonCircleGenerator2d.PropertyBag>
    {
    }
}
