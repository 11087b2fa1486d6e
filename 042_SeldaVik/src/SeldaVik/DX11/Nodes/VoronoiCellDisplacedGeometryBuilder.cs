/*
 * Cell-geometry node that passes a source ICell2dGeometry through an optional vertex displacer and
 * exposes the result as its own ICell2dGeometry. A DisplacedCell2dGeometry holds the output, and
 * its vertex capacity follows the Max Displace Count parameter. At the start of each frame the
 * output is reset and newframe is raised. Update refreshes the source and assigns its geometry as
 * initial data. On the first call of the frame, a connected displacer writes positions into the
 * output's write buffer, which is marked as displaced only when the displacer reports success.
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
    [SceneGraphNode(Name = "DisplacedCell", Category = "Voronoi", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.vorocelldisplacedgeom")]
    public class VoronoiCellDisplacedGeometryBuilder : ISceneGraphNodeInstance, ICell2dGeometry
    {
        ISceneGraphNodeContainer container;

        /// <summary>
        /// Defaults to 65536; each change is passed straight to SetMaxVertex on the output
        /// container.
        /// </summary>
        private INodeParameter<Int32>    maxDisplaceCount;

        private ICell2dGeometry source;

        private Cell2dGeometryBuilder builder = new Cell2dGeometryBuilder();

        /// <summary>
        /// Separate handler for the displacer input; HasInterface tells whether one is connected
        /// and Interface returns it.
        /// </summary>
        private GenericHandler<ICell2dVertexDisplacer> displaceHandler;
        private DisplacedCell2dGeometry displacedCell;


        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ICell2dGeometry>(this);
            this.container.AddHandler<ICell2dGeometry>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);

            this.maxDisplaceCount = this.container.CreateParameter<Int32>("Max Displace Count", 65536);
            this.maxDisplaceCount.ValueChanged += new EventHandler(maxDisplaceCount_ValueChanged);

            this.displacedCell = new DisplacedCell2dGeometry(this.container.RenderDevice);
            this.displacedCell.SetMaxVertex(this.maxDisplaceCount.Value);

            this.displaceHandler = new GenericHandler<ICell2dVertexDisplacer>(this.container, null);
        }

        void maxDisplaceCount_ValueChanged(object sender, EventArgs e)
        {
            this.displacedCell.SetMaxVertex(this.maxDisplaceCount.Value);
        }

        /// <summary>
        /// Starts true so that an Update before the first frame event still attempts a
        /// displacement.
        /// </summary>
        Boolean newframe = true;

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.newframe = true;
            // Reset runs here, ahead of that frame's Update calls.
            this.displacedCell.Reset();
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ICell2dGeometry) source = instance as ICell2dGeometry;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICell2dGeometry) source = null;
        }

        public void Dispose()
        {
            if (this.displacedCell != null) displacedCell.Dispose();
            this.container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
        }

        public void Update()
        {
            if (this.source != null)
            {
                // The source update and AssignInitial run on every call, not only once per frame.
                this.source.Update();
                this.displacedCell.AssignInitial(this.source.Geometry);
            }

            if (this.newframe)
            {
                // Displacement needs a connected displacer, a source and built source geometry; if
                // any is missing, the output keeps just the initial data.
                if (this.displaceHandler.HasInterface && this.source != null && this.source.Geometry != null)
                {
                    Boolean displaced = this.displaceHandler.Interface.Displace(container.RenderContext,
                                                                            source.Geometry.PositionBuffer,
                                                                            this.displacedCell.WriteBuffer);
                    // A displacer can decline, as CellLibraryDisplacerNode does when disabled or
                    // without a shader, and then the output is not marked.
                    if (displaced) this.displacedCell.MarkAsDisplaced();
                }
                // Cleared even when no displacer ran, so displacement is attempted at most once
                // per frame.
                this.newframe = false;
            }
        }

        public ICell2dGeometryContainer Geometry
        {
            get { return this.displacedCell; }
        }
    }
}
