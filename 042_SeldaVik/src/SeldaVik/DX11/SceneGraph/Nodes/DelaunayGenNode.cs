/*
 * Produces a Delaunay mesh from the points of one connected 2D point generator and tells the scene
 * graph when it should be regenerated. A rebuild is pending at creation and whenever the connected
 * generator raises RebuildRequested. Update turns a pending rebuild into a single RebuildRequested
 * event of its own. Generate then passes the current point generator to the builder, which emits
 * the mesh through the caller's vertex and index callbacks.
 */
using System;

using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNodeAttribute( Name = "Delaunay",
        Category = "Generator",
        SubCategory = "",
        SystemName = "flt.dx11.sg.generator.delaunay")]
    public class DelaunayGenNode : IGeometryGenerator
    {
        RenderDevice device;
        DelaunayBuilder builder = new DelaunayBuilder();
        GenericHandler<IPointGenerator2> generator;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IGeometryGenerator>(this);
            this.device = container.RenderDevice;
            generator = new GenericHandler<IPointGenerator2>(container);
            generator.InvalidateRequest += generator_InvalidateRequest;
        }
        bool invalidate = true;
        private void generator_InvalidateRequest(object sender, EventArgs e)
        {
            if (generator.Interface != null)
            {
                // This only sets a flag and the event is raised later from Update, so several
                // requests before the next Update collapse into one.
                generator.Interface.RebuildRequested += (object src, EventArgs arg) => invalidate = true;
            }
        }

        public void Generate(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex)
        {
            builder.SetGenerator(generator.Interface);
            builder.Construct(appendVertex, appendIndex);

        }

        public event EventHandler RebuildRequested;
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (invalidate)
            {
                if (RebuildRequested != null) RebuildRequested(this, new EventArgs());
                invalidate = false;
            }
        }

        public void Dispose()
        {
        }
    }
}
