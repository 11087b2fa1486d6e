/*
 * Compute generator that feeds the geometry of a connected 2D cell source into a
 * CellSplatMeshGenerator and copies the result into the caller's StructuredGeometry. The node
 * keeps one cell reference, set and cleared by connection events. Update only forwards to that
 * source. Generate returns false when the source or its geometry is missing. Dispose releases the
 * splat generator.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SplatCell", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.cellgeomtrisplat")]
    public class TriangulateCellSplatNode : ISceneGraphNodeInstance, IComputeGenerator
    {
        ISceneGraphNodeContainer container;
        private ICell2dGeometry celldata;

        /// <summary>
        /// Created on the container's render device in AssignContainer; this node owns it and
        /// disposes it.
        /// </summary>
        private CellSplatMeshGenerator meshGenerator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.AddHandler<ICell2dGeometry>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.meshGenerator = new CellSplatMeshGenerator(this.container.RenderDevice);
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
            // Nulling the field after disposal keeps a repeated Dispose from releasing the
            // generator twice.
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
            // Returning false leaves the target geometry untouched when there is nothing to splat.
            if (this.celldata == null) return false;
            if (this.celldata.Geometry == null) return false;

            // The source is reassigned on each call, so a rebuilt cell geometry is used without
            // reconnecting.
            this.meshGenerator.SetSource(this.celldata.Geometry);
            geometry.CopyInitial(this.container.RenderContext, meshGenerator);
            return true;
        }
    }
}
