/*
 * Generates rope geometry on the GPU from rope data supplied by a connected rope object. Sink
 * connect and disconnect events keep a single rope object reference current. Update sets the
 * vertex count per rope, then updates the rope object and passes its ropes to the compute
 * generator. Generate copies the generator's output into the supplied geometry only while a rope
 * object is connected, and it returns whether it did.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="Rope",Category="Generator",SubCategory="Compute",SystemName="flt.dx11.sg.csg.ropecsgen")]
    public class RopeCSGeneratorGeometry : ISceneGraphNodeInstance, IComputeGenerator
    {
        /// <summary>
        /// Number of vertices generated along each rope; defaults to 32 and is pushed to the
        /// generator on every Update, whether or not a rope object is connected.
        /// </summary>
        private INodeParameter<int> vpr;

        private ISceneGraphNodeContainer container;
        private RopeGeneratorCS rope;
        private IRopeGeometryObject ropeobject;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.rope = new RopeGeneratorCS(container.RenderDevice);
            this.container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.AddHandler<IRopeGeometryObject>(false);
           
            this.vpr = container.CreateParameter("Vertex Per Rope", 32);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IRopeGeometryObject)
            {
                this.ropeobject = (IRopeGeometryObject)instance;
            }
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IRopeGeometryObject) { this.ropeobject = null; }
        }

       
        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // The vertex count is set before the ropes are assigned, so both reflect this frame
            // when Generate runs.
            this.rope.VertexPerRope = this.vpr.Value;

            if (this.ropeobject != null)
            {
               // The rope object updates first, so the Ropes passed on come from its current
               // state.
               this.ropeobject.Update(parent, settings);
               this.rope.RopeBuilder = ropeobject.Ropes;
            }
           
        }

       
        public bool Generate(StructuredGeometry geometry)
        {
            if (this.ropeobject != null)
            {
                geometry.CopyInitial(this.container.RenderContext, this.rope);
            }
            // Returns false with no rope object, and in that case the supplied geometry is left
            // untouched.
            return (this.ropeobject != null);
        }
    }
}
