/*
 * Registers a generator node named DiscZ by closing SceneGraphGeneratorNode over DiscZBuilder and
 * DiscZ, and adds no behaviour of its own.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators
{
    [SceneGraphNode(Name = "DiscZ", Category = "Geometry", SubCategory = "Generator", SystemName = "flt.dx11.sg.generator.discz")]
    public class SegmentZGeneratorNode : SceneGraphGeneratorNode<DiscZBuilder, DiscZ>
    {
    }
}
