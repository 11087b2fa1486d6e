/*
 * Builds a mesh of line edges from the points of the point generator bound to the node's
 * container, and exposes it as the node's geometry. The flow matches the Delaunay node. A
 * generator change subscribes to the generator's rebuild event, that event sets the invalidate
 * flag, Update queues one load task, and LoadModel replaces the geometry. The vertices are drawn
 * directly, without an index buffer.
 */
using System;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using DataChannels = SeldaVik.Common.DataChannels;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.Core.DX11.Rendering;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
  [SceneGraphNode(Name = "Voronoi", Category = "Geometry", SubCategory = "Edges", SystemName = "flt.dx11.sg.geom.voroedge")]
  public class VoronoiEdgeMeshNode : SceneGraphGeometryNode
  {
    public event EventHandler RebuildRequested;

    GenericHandler<IPointGenerator2> generator;
    bool invalidate = true;
    VoronoiEdgeBuilder builder = new VoronoiEdgeBuilder();

    protected override void Initialized()
    {
      this.generator = new GenericHandler<IPointGenerator2>(Container);
      generator.InvalidateRequest += new EventHandler(generator_InvalidateRequest);
    }

    private void generator_InvalidateRequest(object sender, EventArgs e)
    {
      if (this.generator.Interface != null)
      {
        this.generator.Interface.RebuildRequested += (src, arg) => this.invalidate = true;
      }
    }

    protected override void Update()
    {
      if (invalidate) resourceloader.AddLoadTask((device) => this.LoadModel(device));
      // The flag is cleared after queuing, so repeated requests before the next Update collapse
      // into one rebuild.
      invalidate = false;
    }

    private void LoadModel(RenderDevice device)
    {
      // The old geometry is disposed before the new one is built; if construction fails, Geometry
      // is left empty.
      IDxGeometry geom = Geometry;
      if (geom != null)
      {
        geom.Dispose();
        geom = null;
        Geometry = null;
        InitialGeometry = null;
      }
      ListGeometryAppender appender = new ListGeometryAppender();

      builder.SetGenerator(generator.Interface);
      builder.Construct(appender.AppendVertex, appender.AppendIndex);

      try
      {
        DX11VertexGeometry vgeom = new DX11VertexGeometry((DxDevice)device);
        vgeom.PrimitiveType = "Voronoi";
        // Only the raw buffer is kept here, so the vertex size and count below have to be set by
        // hand for the draw to cover every vertex.
        vgeom.VertexBuffer = DX11VertexBuffer.CreateImmutable<Pos4Norm3Tex2Vertex>((DxDevice)device, appender.Vertices.ToArray()).Buffer;
        vgeom.VertexSize = Pos4Norm3Tex2Vertex.VertexSize;
        vgeom.VerticesCount = appender.Vertices.Count;
        vgeom.InputLayout = Pos4Norm3Tex2Vertex.Layout;
        // Under LineList each consecutive pair of vertices is one edge, so for example 10 vertices
        // draw 5 segments.
        vgeom.Topology = SharpDX.Direct3D.PrimitiveTopology.LineList;
        vgeom.HasBoundingBox = false;
        Geometry = vgeom;
        InitialGeometry = vgeom;
      }
      catch { }
    }


  }
}
