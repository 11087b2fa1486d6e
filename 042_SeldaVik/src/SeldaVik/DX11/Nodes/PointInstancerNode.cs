/*
 * Compute generator that feeds the positions of a connected 2D cell geometry, together with a
 * child geometry generator, into an InstancePositionGenerator. AssignContainer registers handlers
 * for both inputs and creates the instancer on the render device. Connecting a generator hands it
 * to the instancer at once. Update forwards the per-frame update to both children. When both
 * children are present and the cell geometry exists, Generate points the instancer at the cell
 * positions and copies its output into the caller's StructuredGeometry.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "CellPoints", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.cellgeompoint")]
    public class PointInstancerNode : ISceneGraphNodeInstance, IComputeGenerator
    {
        ISceneGraphNodeContainer container;
        private ICell2dGeometry celldata;

        private IGeometryGenerator geomgen;
        /// <summary>
        /// Created in AssignContainer and kept for the node's lifetime; it is reconfigured on each
        /// Generate rather than rebuilt.
        /// </summary>
        private InstancePositionGenerator instancer;


        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.AddHandler<ICell2dGeometry>(false);
            this.container.AddHandler<IGeometryGenerator>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.instancer = new InstancePositionGenerator(container.RenderDevice);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ICell2dGeometry) this.celldata = instance as ICell2dGeometry;
            if (instance is IGeometryGenerator)
            {
                this.geomgen = instance as IGeometryGenerator;
                // The instancer keeps this generator; disconnection clears only geomgen, so the
                // null check in Generate is what stops further use.
                this.instancer.SetGenerator(this.geomgen);
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICell2dGeometry) celldata = null;
            if (instance is IGeometryGenerator) geomgen = null;
        }


        public void Dispose()
        {
        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.geomgen != null) this.geomgen.Update(parent, settings);
            if (this.celldata != null) this.celldata.Update();
        }

        public bool Generate(StructuredGeometry geometry)
        {
            // Any missing input returns false before the target geometry is touched, so the
            // caller's geometry stays as it was.
            if (this.celldata == null) return false;
            if (this.celldata.Geometry == null) return false;
            if (this.geomgen == null) return false;

            // The buffer and vertex count are set on every call, so a cell geometry rebuilt since
            // the last call is picked up.
            this.instancer.SetPositionBuffer(this.celldata.Geometry.PositionBuffer, this.celldata.Geometry.VertexCount);

            geometry.CopyInitial(this.container.RenderContext, this.instancer);
            return true;
        }
    }
}
