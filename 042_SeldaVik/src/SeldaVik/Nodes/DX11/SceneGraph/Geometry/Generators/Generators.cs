using SharpDX;
using System.ComponentModel;
using SeldaVik.API.DX11;
using SeldaVik.API;

using FeralTic.DX11.Geometry;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.Nodes.DX11.SceneGraph.Geometry.Generators
{
    /// <summary>
    /// Each class below pairs a geometry builder with its settings type through
    /// SceneGraphGeneratorNode. The attributes supply the name shown in the Geometry category and
    /// the SystemName key. Keep every SystemName unique and unchanged, since it identifies the node
    /// apart from its display name. A new primitive needs only another attribute and an empty
    /// subclass like these.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "Cylinder",
        Category = "Geometry",
        SubCategory = "Generator",
        SystemName = "flt.dx11.sg.generator.Cylinder")]
    public class CylinderGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<CylinderBuilder, Cylinder>
    { }

    [SceneGraphNodeAttribute(Name = "Octahedron",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Octahedron")]
    public class OctahedronGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<OctahedronBuilder, Octahedron>
    { }

    [SceneGraphNodeAttribute(Name = "IcoGrid",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.IcoGrid")]
    public class IcoGridGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<IcoGridBuilder, IcoGrid>
    { }

    [SceneGraphNodeAttribute(Name = "Grid",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Grid")]
    public class GridGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<GridBuilder, Grid>
    { }

    [SceneGraphNodeAttribute(Name = "Quad",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Quad")]
    public class QuadGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<QuadBuilder, Quad>
    { }

    [SceneGraphNodeAttribute(Name = "IcoSphere",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.IcoSphere")]
    public class IcoSpheredGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<IcoSphereBuilder, IcoSphere>
    { }

    [SceneGraphNodeAttribute(Name = "Dodecahedron",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Dodecahedron")]
    public class DodecahedronGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<DodecahedronBuilder, Dodecahedron>
    { }

    [SceneGraphNodeAttribute(Name = "Segment",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Segment")]
    public class SegmentGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<SegmentBuilder, Segment>
    { }

    [SceneGraphNodeAttribute(Name = "Sphere",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Sphere")]
    public class SphereGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<SphereBuilder, Sphere>
    { }

    [SceneGraphNodeAttribute(Name = "Tetrahedron",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Tetrahedron")]
    public class TetrahedronGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<TetrahedronBuilder, Tetrahedron>
    { }

    [SceneGraphNodeAttribute(Name = "Triangle",
       Category = "Geometry",
       SubCategory = "Generator",
       SystemName = "flt.dx11.sg.generator.Triangle")]
    public class TriangleGeneratorNode : SeldaVik.DX11.SceneGraph.SceneGraphGeneratorNode<TriangleBuilder, Triangle>
    { }
}
