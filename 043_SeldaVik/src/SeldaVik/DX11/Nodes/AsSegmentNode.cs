/*
 * Turns the vertices and connection table of a connected builder node into line-list segment
 * geometry. AssignContainer binds the node as an ISegmentGeometryObject and listens for
 * IVertexTableDataReader sub-objects, whose arrival or removal sets or clears connectionBuilder.
 * Update does nothing until both settings and a builder are present. It then refreshes the
 * builder, replaces the GPU position and index buffers, and emits three edges per triangle. Draw
 * issues an indexed draw as a line list, so it relies on Update having built IndexBuffer first.
 */
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "AsSegment", Category = "Geometry", SubCategory = "Connections", SystemName = "flt.dx11.sg.geom.assegment")]
    public class AsSegmentNode : ISceneGraphNodeInstance, ISegmentGeometryObject
    {
        ISceneGraphNodeContainer container;

        ConnectionBuilderNode connectionBuilder;


        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ISegmentGeometryObject>(this);

            // Opens the sink slot through which the connection builder arrives; the connect
            // handler below fills connectionBuilder from it.
            this.container.AddHandler<IVertexTableDataReader>(false);


            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        void Sink_SubObjectConnected(object instance)
        {
            // Any sub-object that is not a vertex-table reader is ignored, both here and on
            // disconnect.
            if (instance is IVertexTableDataReader)
            {
                connectionBuilder = (ConnectionBuilderNode)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IVertexTableDataReader)
            {
                connectionBuilder = null;
            }
        }

        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (settings == null || connectionBuilder == null)
                return;

            // The builder is updated first so that Vertices and ConnectionTable hold this frame's
            // data before buffers are built from them.
            connectionBuilder.Update(parent, settings);

            // Both buffers are created in the same Update, so a non-null PositionBuffer is taken
            // to mean IndexBuffer exists too. The old pair is released before being replaced.
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
                IndexBuffer.Dispose();
            }

            //Buffers
            this.PositionBuffer = FeralTic.DX11.Resources.DX11StructuredBuffer.CreateImmutable(this.container.RenderDevice, connectionBuilder.Vertices.ToArray());


            List<int> tris = new List<int>();
            VertexTriangleReader all = new VertexTriangleReader(connectionBuilder, connectionBuilder.ConnectionTable);
            // Each triangle becomes three index pairs, X-Y, Y-Z and Z-X, for the line list. For
            // example, triangle (0,1,2) appends 0,1,1,2,2,0.
            for (int i = 0; i < connectionBuilder.Vertices.Count; i++)
            {
                var triangles = all.GetTriangles(i);
                foreach (var t in triangles)
                {
                    tris.Add(t.X);
                    tris.Add(t.Y);
                    tris.Add(t.Y);
                    tris.Add(t.Z);
                    tris.Add(t.Z);
                    tris.Add(t.X);
                }
            }

            //Create index buffer
            this.IndexBuffer = FeralTic.DX11.Resources.DX11IndexBuffer.CreateImmutable(this.container.RenderDevice, tris.ToArray());
        }

        public FeralTic.DX11.Resources.DX11StructuredBuffer PositionBuffer
        {
            get; private set;
        }

        public FeralTic.DX11.Resources.DX11IndexBuffer IndexBuffer
        {
            get; private set;
        }


        public void Draw(FeralTic.DX11.RenderContext context)
        {
            context.Context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.LineList;
            context.Context.DrawIndexed(this.IndexBuffer.IndicesCount, 0, 0);

        }
    }
}
