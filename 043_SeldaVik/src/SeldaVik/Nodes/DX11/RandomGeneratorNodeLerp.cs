/*
 * Point generator node that closes PointGeneratorNode over RandomGenerator2dLerp and its
 * PropertyBag, registered as Random2dLerp; all behaviour comes from the base.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Random2dLerp", Category = "Generator", SubCategory = "Point", SystemName = "flt.dx11.sg.pointgenerator.random2dlerp")]
    public class RandomGeneratorNodeLerp : PointGeneratorNode<SeldaVik.Core.DX11.Rendering.RandomGenerator2dLerp, SeldaVik.Core.DX11.Rendering.RandomGenerator2dLerp.PropertyBag>
    {
    }
}
