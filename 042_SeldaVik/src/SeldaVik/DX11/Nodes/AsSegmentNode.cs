/*
 * Builds line-list segment geometry from a connected connection builder. On every Update the
 * builder is updated and its vertices are uploaded into a new immutable structured buffer. Each
 * triangle the triangle reader reports for each vertex is then expanded into its three edges as
 * index pairs. Draw renders those indices as lines and relies on Update having created the index
 * buffer.
 */
using System.ComponentModel.Composition;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using FeralTic.Resources;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Geometry;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using System.Collections.Generic;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "AsSegment", SystemName = "flt.dx11.sg.geom.assegment", Category = "Geometry", SubCategory = "Connections")]
    public class AsSegmentNode : ISceneGraphNodeInstance , ISegmentGeometryObject
    {        
        private ISceneGraphNodeContainer container;
        /// <summary>
        /// Connected builder. Update does nothing while it is null.
        /// </summary>
        private ConnectionBuilderNode connectionBuilder;      

        public void AssignContainer(ISceneGraphNodeContainer container)
        {          
            this.container = container;
            this.container.BindInterface<ISegmentGeometryObject>( this);
                       
            this.container.AddHandler<IVertexTableDataReader>(false);
            this.container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IVertexTableDataReader)
            {
                // Accepts only ConnectionBuilderNode instances. Any other IVertexTableDataReader
                // raises InvalidCastException at this cast.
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

        public void Update( IRenderObject parent, SceneGraphSettings settings )
        {
            // Without settings or a connected builder, the buffers from the last successful Update
            // stay in place.
            if (settings == null || connectionBuilder==null ) return;

            connectionBuilder.Update(parent, settings);

            // Both buffers are rebuilt on every call, so the old pair is released first. They are
            // always created together, so checking one stands for both.
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
                IndexBuffer.Dispose();
            }

            // One Vector3 per builder vertex, in the builder's order, so the indices below address
            // these entries.
            this.PositionBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.container.RenderDevice, connectionBuilder.Vertices.ToArray());

            List<int> newIndices = new List<int>();
            VertexTriangleReader trisReader = new VertexTriangleReader(this.connectionBuilder, this.connectionBuilder.ConnectionTable);

            // Asks the reader for the triangles of each vertex in turn. If it returns the same
            // triangle for several vertices, that triangle's edges are added once per vertex.
            for (int i = 0; i < connectionBuilder.Vertices.Count; i++)
            {
                IEnumerable<Int3> tris = trisReader.GetTriangles(i);

                // A triangle X,Y,Z becomes the edges X-Y, Y-Z and Z-X, which is six indices per
                // triangle.
                foreach (Int3 it in tris)
                {
                    newIndices.Add(it.X);
                    newIndices.Add(it.Y);

                    newIndices.Add(it.Y);
                    newIndices.Add(it.Z);

                    newIndices.Add(it.Z);
                    newIndices.Add(it.X);
                }

            }

            this.IndexBuffer = DX11IndexBuffer.CreateImmutable(this.container.RenderDevice, newIndices.ToArray());
      
        }             
 
        public DX11StructuredBuffer PositionBuffer { get; private set; }

        public DX11IndexBuffer IndexBuffer { get; private set; }

        /// <summary>
        /// Sets the LineList topology so that each index pair draws one segment. It binds no
        /// buffers itself and draws IndicesCount indices starting at index 0.
        /// </summary>
        public void Draw(RenderContext context)
        {
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
            context.Context.DrawIndexed(IndexBuffer.IndicesCount, 0, 0);
        }

    }

    
}
