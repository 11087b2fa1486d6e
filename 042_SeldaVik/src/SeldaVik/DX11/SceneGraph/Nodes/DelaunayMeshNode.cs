/*
 * Builds a triangle mesh from the 2D points of the point generator bound to the node's container,
 * and exposes it as the node's geometry. Initialized creates the generator handler. When that
 * handler reports a change, the node subscribes to the generator's own rebuild event, which only
 * sets the invalidate flag. Update turns a set flag into one queued load task, and LoadModel, run
 * later by the resource loader with a device, replaces the geometry.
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
  [SceneGraphNode(Name = "Delaunay", Category = "Geometry", SubCategory = "", SystemName = "flt.dx11.sg.geom.delaunay")]
  public class DelaunayMeshNode : SceneGraphGeometryNode
  {
    public event EventHandler RebuildRequested;

    GenericHandler<IPointGenerator2> generator;
    /// <summary>
    /// Starts true so the first Update queues a build before any generator has asked for one.
    /// </summary>
    bool invalidate = true;
    DelaunayBuilder builder = new DelaunayBuilder();

    protected override void Initialized()
    {
      this.generator = new GenericHandler<IPointGenerator2>(Container);
      generator.InvalidateRequest += new EventHandler(generator_InvalidateRequest);
    }


    private void generator_InvalidateRequest(object sender, EventArgs e)
    {
      if (this.generator.Interface != null)
      {
        // The handler only sets the flag; the actual rebuild waits for the next Update.
        this.generator.Interface.RebuildRequested += (src, arg) => this.invalidate = true;
      }
    }

    protected override void Update()
    {
      // The flag is cleared right after queuing, so several rebuild requests between two updates
      // give a single load task.
      if (invalidate) resourceloader.AddLoadTask((device) => this.LoadModel(device));
      invalidate = false;
    }

    private void LoadModel(RenderDevice device)
    {
      // The old geometry is disposed before rebuilding; if construction fails, Geometry stays
      // null.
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
        DX11IndexedGeometry vgeom = new DX11IndexedGeometry((DxDevice)device);
        vgeom.PrimitiveType = "Delaunay";
        vgeom.VertexBuffer = DX11VertexBuffer.CreateImmutable<Pos4Norm3Tex2Vertex>((DxDevice)device, appender.Vertices.ToArray());
        vgeom.IndexBuffer = DX11IndexBuffer.CreateImmutable((DxDevice)device, appender.Indices.ToArray());
        vgeom.InputLayout = Pos4Norm3Tex2Vertex.Layout;
        // Each group of three indices from the builder forms one triangle.
        vgeom.Topology = SharpDX.Direct3D.PrimitiveTopology.TriangleList;
        vgeom.HasBoundingBox = false;
        Geometry = vgeom;
        InitialGeometry = vgeom;
      }
      catch { }
    }
  }
}
