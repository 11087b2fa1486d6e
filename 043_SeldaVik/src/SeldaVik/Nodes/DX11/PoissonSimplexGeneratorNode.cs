/*
 * Point generator node that closes PointGeneratorNode over PoissonSimplexCircleGenerator2d and its
 * PropertyBag, registered as PoissonSimplex; all behaviour comes from the base.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "PoissonSimplex", Category = "Generator", SubCategory = "Point", SystemName = "flt.dx11.sg.pointgenerator.poissoncnoise")]
    public class PoissonSimplexGeneratorNode : PointGeneratorNode<SeldaVik.Core.DX11.Rendering.PoissonSimplexCircleGenerator2d, SeldaVik.Core.DX11.Rendering.PoissonSimplexCircleGenerator2d.PropertyBag>
    {
    }
}
