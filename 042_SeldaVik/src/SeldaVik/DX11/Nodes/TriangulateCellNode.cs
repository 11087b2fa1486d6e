/*
 * Compute generator that turns the geometry of a connected 2D cell source into mesh data through a
 * CellMeshGenerator. AssignContainer registers one ICell2dGeometry handler and creates the mesh
 * generator on the container's device, and connection events keep the single cell reference
 * current. Update only forwards to the cell source. Generate copies the mesh into the caller's
 * StructuredGeometry when the source and its geometry both exist, and returns false otherwise.
 * Dispose unhooks the sink events and releases the mesh generator.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "TriangulateCell", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.cellgeomtri")]
    public class TriangulateCellNode : ISceneGraphNodeInstance, IComputeGenerator
    {
        ISceneGraphNodeContainer container;

        /// <summary>
        /// Last connected cell source, or null when none is connected.
        /// </summary>
        private ICell2dGeometry celldata;

        private CellMeshGenerator meshGenerator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.AddHandler<ICell2dGeometry>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.meshGenerator = new CellMeshGenerator(this.container.RenderDevice);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ICell2dGeometry) celldata = instance as ICell2dGeometry;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICell2dGeometry) celldata = null;
        }


        public void Dispose()
        {
            // The container is null if Dispose runs before AssignContainer, and nulling the
            // generator makes a second Dispose skip it.
            if (this.container != null)
            {
                this.container.Sink.SubObjectConnected -= Sink_SubObjectConnected;
                this.container.Sink.SubObjectDisconnected -= Sink_SubObjectDisconnected;
            }
            if (this.meshGenerator != null)
            {
                this.meshGenerator.Dispose();
                this.meshGenerator = null;
            }
        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (celldata != null)
            {
                celldata.Update();    
            }
        }

        public bool Generate(StructuredGeometry geometry)
        {
            if (this.celldata == null) return false;
            // A connected source can still report a null Geometry before it has built anything, so
            // both checks are needed.
            if (this.celldata.Geometry == null) return false;

            // The source is set on every call, so the generator always reads the cell geometry
            // that is current at this moment.
            this.meshGenerator.SetSource(this.celldata.Geometry);
            geometry.CopyInitial(this.container.RenderContext, meshGenerator);
            return true;
        }
    }
}
