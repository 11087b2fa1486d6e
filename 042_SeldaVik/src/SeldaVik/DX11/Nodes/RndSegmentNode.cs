/*
 * Builds one random walk across a connected vertex table and draws it as line segments. When a
 * ConnectionBuilderNode is attached through the sink, Update refreshes it, uploads its vertices to
 * an immutable structured buffer, and steps from the start vertex to randomly chosen candidate
 * vertices, writing each step as an index pair. Draw renders those pairs as a line list, so it
 * needs the buffers from an earlier Update. With Avoid Repass on, the walk skips vertices it has
 * already visited.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "RandomSegment",Category="Geometry",SubCategory="Connections", SystemName = "flt.dx11.sg.geom.rndsegment")]
    public class RndSegmentNode : ISceneGraphNodeInstance, ISegmentGeometryObject
    {
        /// <summary>
        /// Read on every Update, which rebuilds the whole path from scratch, so changing any of
        /// these changes the entire walk.
        /// </summary>
        INodeParameter<int> startVertex;
        INodeParameter<int> seed;
        INodeParameter<int> pathcount;
        INodeParameter<bool> avoidrepath;

        ISceneGraphNodeContainer container;

        /// <summary>
        /// Set and cleared by the sink events; while it is null, Update returns at once and the
        /// buffers from the last run stay in place.
        /// </summary>
        ConnectionBuilderNode connectionBuilder;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            // Publishing ISegmentGeometryObject exposes PositionBuffer, IndexBuffer and Draw to
            // consumers, and the handler admits the vertex-table input that supplies the graph.
            container.BindInterface<ISegmentGeometryObject>(this);
            container.AddHandler<IVertexTableDataReader>();
            startVertex = container.CreateParameter("Start Vertex", 0);
            seed = container.CreateParameter("Seed", 0);
            pathcount = container.CreateParameter("Segment Count", 1);
            avoidrepath = container.CreateParameter("Avoid Repass", false);
            container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        void Sink_SubObjectConnected(object instance)
        {
            // The cast requires the connected reader to be a ConnectionBuilderNode, because Update
            // reads its Vertices and ConnectionTable.
            if (instance is IVertexTableDataReader)
                connectionBuilder = (ConnectionBuilderNode)instance;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IVertexTableDataReader)
                connectionBuilder = null;
        }

        public void Dispose()
        {
            
        }
        
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (settings == null)
                return;
            if (connectionBuilder == null)
                return;
            
            // The builder is updated first so that Vertices and ConnectionTable reflect this frame
            // before they are read.
            connectionBuilder.Update(parent,settings);

            // Both buffers are created together in Update, so a non-null position buffer means an
            // index buffer exists too; both are released before being replaced.
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
                IndexBuffer.Dispose();
            }

            var verts = connectionBuilder.Vertices;
            PositionBuffer = DX11StructuredBuffer.CreateImmutable(container.RenderDevice, connectionBuilder.Vertices.ToArray());

            List<int> indices = new List<int>();

            // GetVertices(currentIndex) on these readers supplies the candidate next vertices for
            // each step, taken from the connection table.
            VertexTriangleReader builder = new VertexTriangleReader(connectionBuilder, connectionBuilder.ConnectionTable);
            VertexConnectionReader subreader = new VertexConnectionReader(builder);
            // A fixed seed repeats the same picks, and so the same path, for an unchanged
            // topology.
            Random r = new Random(seed.Value);

            if (!this.avoidrepath.Value)
            {
                int currentIndex = startVertex.Value;

                // Each step appends the pair (current, next), so the lines form a chain: with
                // Segment Count 3 going from vertex 0 through 5 and 2 to 7, the indices are
                // 0,5,5,2,2,7, which is six indices drawn as three lines.
                for (int k = 0; k < pathcount.Value; k++)
                {
                    int[] conns = subreader.GetVertices(currentIndex).ToArray();
                    int rndIndex = r.Next(0, conns.Length);
                    int rndVertex = conns[rndIndex];
                    indices.Add(currentIndex);
                    indices.Add(rndVertex);
                    currentIndex = rndVertex;
                }
            }
            else
            {
                int currentIndex = startVertex.Value;
                // Vertices already on the path; candidates found in this list are filtered out, so
                // the walk never visits a vertex twice.
                var passed = new List<int>();

                passed.Add(currentIndex);
                for (int k = 0; k < pathcount.Value; k++)
                {

                    int[] conns = subreader.GetVertices(currentIndex).Where(idtest => !passed.Contains(idtest)).ToArray();
                    // When no unvisited candidate remains, the walk ends early with fewer segments
                    // than Segment Count.
                    if (conns.Length == 0)
                        break;
                    int rndIndex = r.Next(0, conns.Length);
                    int rndVertex = conns[rndIndex];
                    indices.Add(currentIndex);
                    indices.Add(rndVertex);
                    currentIndex = rndVertex;
                    passed.Add(currentIndex);
                }
            }

            IndexBuffer = DX11IndexBuffer.CreateImmutable(container.RenderDevice, indices.ToArray());
            
        }

        public DX11StructuredBuffer PositionBuffer
        {
            get;
            private set;
        }

        public DX11IndexBuffer IndexBuffer
        {
            get;
            private set;
        }

        public void Draw(RenderContext context)
        {
            // Indices are read as separate pairs, matching the pairs written in Update.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
            context.Context.DrawIndexed(IndexBuffer.IndicesCount, 0, 0);
        }
    }
}
