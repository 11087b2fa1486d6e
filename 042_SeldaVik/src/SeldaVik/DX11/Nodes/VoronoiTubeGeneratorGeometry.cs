/*
 * Produces tube geometry on the GPU by instancing a connected source mesh at transforms from an
 * edge tube builder fed by a connected point generator. Connecting a point generator hands it to
 * the builder, subscribes its rebuild requests and marks the matrices stale. Update refreshes the
 * mesh generator and, only when the matrices are stale, rebuilds them and passes them to the
 * instancer. Generate returns false unless both the point generator and the mesh generator are
 * connected; otherwise it copies the instanced result into the supplied geometry.
 */
using System;
using SharpDX;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "VoronoiTube", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.vorotube")]
    public class VoronoiTubeGeneratorGeometry : ISceneGraphNodeInstance, IComputeGenerator
    {
        /// <summary>
        /// Builds the instance matrices from the connected point generator's output when Construct
        /// is called.
        /// </summary>
        SeldaVik.Core.DX11.Rendering.VoronoiEdgeTubeBuilder builder = new VoronoiEdgeTubeBuilder();

        private ISceneGraphNodeContainer container;


        private IPointGenerator2 pointgen;
        private IGeometryGenerator geomgen;

        /// <summary>
        /// Pending-rebuild flag: set on point generator connection or on a rebuild request, and
        /// cleared after the matrices are passed to the instancer.
        /// </summary>
        private bool rebuild = false;


        private InstancerGenerator instancer;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.AddHandler<IPointGenerator2>(false);
            this.container.AddHandler<IGeometryGenerator>(false);
           this.container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;
            this.instancer = new InstancerGenerator(container.RenderDevice);
            
        }
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IPointGenerator2)
            {
                this.pointgen = (IPointGenerator2)instance;
                this.pointgen.RebuildRequested += this.pointgen_RebuildRequested;
                // The builder is given the generator before the rebuild is flagged, so the next
                // Construct reads from it.
                this.builder.SetGenerator(this.pointgen);
                this.rebuild = true;
            }
            if (instance is IGeometryGenerator)
            {

                this.geomgen = (IGeometryGenerator)instance;
                // The connected mesh becomes the shape that the instancer places at each matrix.
                this.instancer.SetGenerator(geomgen);
            }
        }
        private void pointgen_RebuildRequested(object sender, EventArgs e)
        {
            this.rebuild = true;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IPointGenerator2) { this.pointgen = null; }
            if (instance is IGeometryGenerator) { this.geomgen = null; }
        }
        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.geomgen != null)
            {
                this.geomgen.Update(parent, settings);
            }
            // Construct runs only on a pending rebuild, so frames without requests reuse the
            // matrices already held by the instancer.
            if (this.rebuild)
            {
                var mat = builder.Construct();
                this.instancer.SetMatrices(mat);
                this.rebuild = false;
            }
        }

      
        public bool Generate(StructuredGeometry geometry)
        {
            // With either input missing nothing is copied and false is returned, which tells the
            // caller that the geometry was not filled.
            if (this.pointgen == null || this.geomgen == null)
            {
                return false;
            }
            geometry.CopyInitial(this.container.RenderContext, this.instancer);
            return true;
        }
    }
}
