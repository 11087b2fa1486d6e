/*
 * Builds rope geometry through a compute rope generator, using the ropes of a connected rope
 * geometry object. Update pushes the vertices-per-rope count from its parameter, updates the rope
 * object and hands its ropes to the generator. Generate then copies that generator's output into
 * the supplied geometry. When no rope object is connected, Generate writes nothing and returns
 * false, while the generator keeps the ropes set by the last Update that had one.
 */
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.Mathematics;

using SeldaVik.API.Nodes.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Rope", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.ropecsgen")]
    public class RopeCSGeneratorGeometry : ISceneGraphNodeInstance, SceneGraph.IComputeGenerator
    {
        private API.INodeParameter<int> vpr;
        private ISceneGraphNodeContainer container;
        private RopeGeneratorCS rope; 
        private SceneGraph.IRopeGeometryObject ropeobject;
                
        #region Node Implementation
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.rope = new RopeGeneratorCS(container.RenderDevice);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.container.BindInterface<SceneGraph.IComputeGenerator>(this);
            this.container.AddHandler<SceneGraph.IRopeGeometryObject>(false);
            // Default of 32 vertices per rope.
            this.vpr = container.CreateParameter<int>("Vertex Per Rope", 32);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is SceneGraph.IRopeGeometryObject) { this.ropeobject = (SceneGraph.IRopeGeometryObject)instance;}
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SceneGraph.IRopeGeometryObject) { this.ropeobject = null; }
        }

        public void Dispose()
        {
        }

        public void Update(DX11.Interfaces.IRenderObject parent,DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Applied on every Update, even when no rope object is connected.
            this.rope.VertexPerRope = this.vpr.Value;
            if (this.ropeobject != null)
            {
                this.ropeobject.Update(parent, settings);
                this.rope.RopeBuilder = this.ropeobject.Ropes;
            }
        }

        public bool Generate(StructuredGeometry geometry)
        {
            if (this.ropeobject != null)
                geometry.CopyInitial(this.container.RenderContext, this.rope);
            // False tells the caller that the geometry was not written.
            return this.ropeobject != null;
        }

        #endregion
    }
}
