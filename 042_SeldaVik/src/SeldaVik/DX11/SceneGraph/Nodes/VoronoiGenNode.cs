/*
 * Produces a Voronoi mesh from the points of all connected 2D point generators and tells the scene
 * graph when to regenerate it. The invalidate flag is set once at creation and then only by the
 * bang-style Rebuild parameter. Update converts a pending flag into one RebuildRequested event.
 * Generate hands the current children to the builder, which emits vertices and indices through the
 * caller's callbacks.
 */
using System;

using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNodeAttribute(Name = "Voronoi",
        Category = "Generator",
        SubCategory = "",
        SystemName = "flt.dx11.sg.generator.voronoi")]
    public class VoronoiGenNode : IGeometryGenerator
    {
        INodeParameter<bool> rebuild;

        RenderDevice device;
        VoronoiBuilder builder = new VoronoiBuilder();

        MultipleGenericHandler<IPointGenerator2> mg;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IGeometryGenerator>(this);
            rebuild = container.CreateParameter("Rebuild", false).SetBoolBehaviour(BoolBehaviour.Bang);
            rebuild.ValueChanged += generator_InvalidateRequest;
            this.device = container.RenderDevice;
            mg = new MultipleGenericHandler<IPointGenerator2>(container);
        }
        bool invalidate = true;
        private void generator_InvalidateRequest(object sender, EventArgs e)
        {
            invalidate = true;
        }

        public void Generate(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendIndex)
        {
            // The child list is read on every call, so generators connected since the last rebuild
            // are included the next time Generate runs.
            builder.SetGenerators(mg.Children);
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
