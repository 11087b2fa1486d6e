/*
 * Registers the Box generator node by closing SceneGraphGeneratorNode over BoxBuilder and Box, and
 * adds no behaviour of its own.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators
{
    [SceneGraphNode(Name = "Box", Category = "Geometry", SubCategory = "Generator", SystemName = "flt.dx11.sg.generator.Box")]
    public class BoxGeneratorNode : SceneGraphGeneratorNode<BoxBuilder, Box>
    {
    }
}
