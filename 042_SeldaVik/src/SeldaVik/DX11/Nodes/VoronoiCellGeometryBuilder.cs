/*
 * Cell-geometry node that builds a Cell2dGeometry from a connected IPointGenerator2 through
 * Cell2dGeometryBuilder. Connecting a point generator hands it to the builder, subscribes to its
 * RebuildRequested event and flags a rebuild; that event sets the same flag. Update rebuilds only
 * when the flag is set and no rebuild has happened yet this frame. Before constructing the new
 * geometry it disposes the previous one. Geometry stays null until the first rebuild.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "CellGeometry", Category = "Voronoi", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.vorocellgeom")]
    public class VoronoiCellGeometryBuilder : ISceneGraphNodeInstance, ICell2dGeometry
    {
        private ISceneGraphNodeContainer container;

        Cell2dGeometryBuilder builder = new Cell2dGeometryBuilder();

        private IPointGenerator2 pointgen;

        /// <summary>
        /// Set on connection and on each RebuildRequested; cleared only after a construction.
        /// </summary>
        private Boolean rebuild = false;

        private Cell2dGeometry cellGeom;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ICell2dGeometry>(this);
            this.container.AddHandler<IPointGenerator2>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
        }

        Boolean newframe = true;

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.newframe = true;
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IPointGenerator2)
            {
                pointgen = instance as IPointGenerator2;
                pointgen.RebuildRequested += new EventHandler(pointgen_RebuildRequested);
                builder.SetGenerator(pointgen);
                this.rebuild = true;
            }
            
        }

        void pointgen_RebuildRequested(object sender, EventArgs e)
        {
            this.rebuild = true;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Only the reference is cleared: the builder keeps its generator and no rebuild is
            // flagged, so the last built geometry remains exposed.
            if (instance is IPointGenerator2) pointgen = null;
        }

        public void Dispose()
        {
            if (this.cellGeom != null) cellGeom.Dispose();
            this.container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
        }

        public void Update()
        {
            // Both flags are needed, so a request that arrives after this frame's rebuild waits
            // until the next frame; several requests within one frame cause one construction.
            if (this.rebuild && this.newframe)
            {
                if (this.cellGeom != null)
                {
                    // The previous geometry is released before the replacement is built, so
                    // geometry resources are not held twice.
                    this.cellGeom.Dispose();
                    this.cellGeom = null;
                }

                this.cellGeom = this.builder.Construct(this.container.RenderDevice);

                rebuild = false;
                this.newframe = false;
            }
        }

        public ICell2dGeometryContainer Geometry
        {
            get { return this.cellGeom; }
        }
    }
}
