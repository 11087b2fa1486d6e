/*
 * Builds several random walks over a connected vertex table, all starting from the same vertex,
 * and draws them together as one line list. Update refreshes the attached ConnectionBuilderNode,
 * uploads its vertices to an immutable structured buffer, then runs the requested number of walks
 * and appends every step as an index pair to a single index buffer. All walks share one seeded
 * random generator, so later walks take other branches while the whole set repeats for an
 * unchanged seed and topology. Draw renders the buffers built by the last Update.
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
    [SceneGraphNode(Name = "RandomSegments",Category="Geometry",SubCategory="Connections", SystemName = "flt.dx11.sg.geom.rndsegments")]
    public class RndSegmentsNode : ISceneGraphNodeInstance, ISegmentGeometryObject
    {
       

        /// <summary>
        /// Watch the display names: segmentCount is shown as "Path Count" and sets how many walks
        /// run, while pathcount is shown as "Segment Count" and sets the steps in each walk.
        /// </summary>
        INodeParameter<int> startVertex;
        INodeParameter<int> segmentCount;
        INodeParameter<int> seed;
        INodeParameter<int> pathcount;
        INodeParameter<bool> avoidrepath;
        INodeParameter<bool> preferup;

        ISceneGraphNodeContainer container;

        /// <summary>
        /// Set and cleared by the sink events; while it is null, Update leaves the previous buffers
        /// untouched.
        /// </summary>
        ConnectionBuilderNode connectionBuilder;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<ISegmentGeometryObject>(this);
            container.AddHandler<IVertexTableDataReader>();
            startVertex = container.CreateParameter("Start Vertex", 0);
            segmentCount = container.CreateParameter("Path Count", 1);
            seed = container.CreateParameter("Seed", 0);
            pathcount = container.CreateParameter("Segment Count", 1);
            avoidrepath = container.CreateParameter("Avoid Repass", false);
            preferup = container.CreateParameter("Prefer Up", false);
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
            
            // The builder is refreshed before its vertices and connections are read.
            connectionBuilder.Update(parent,settings);

            // Both buffers are always created together below, so one null check covers releasing
            // both.
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
                IndexBuffer.Dispose();
            }

            var verts = connectionBuilder.Vertices;
            PositionBuffer = DX11StructuredBuffer.CreateImmutable(container.RenderDevice, connectionBuilder.Vertices.ToArray());

            List<int> indices = new List<int>();


            VertexTriangleReader builder = new VertexTriangleReader(connectionBuilder, connectionBuilder.ConnectionTable);
            VertexConnectionReader subreader = new VertexConnectionReader(builder);
            // Created once per Update and shared by every walk, so each walk continues the random
            // sequence instead of repeating the first walk's picks.
            Random r = new Random(seed.Value);

            if (!this.avoidrepath.Value)
            {
                
                // Every walk restarts at the start vertex: Path Count 2 with Segment Count 3 gives
                // two chains of three lines each, 12 indices in all, and the chains may overlap.
                for (int i = 0; i < this.segmentCount.Value; i++)
                {
                    int currentIndex = startVertex.Value;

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
            }
            else
            {
                for (int i = 0; i < this.segmentCount.Value; i++)
                {
                    int currentIndex = startVertex.Value;

                    // The visited list is reset for each walk, so a walk never revisits its own
                    // vertices but may cross or retrace another walk.
                    var passed = new List<int>();
                    passed.Add(currentIndex);
                    for (int k = 0; k < pathcount.Value; k++)
                    {
                       
                        int[] conns = subreader.GetVertices(currentIndex).Where(idtest=>!passed.Contains(idtest)).ToArray();
                        // A walk with no unvisited candidate left stops early, and the outer loop
                        // starts the next walk from the start vertex.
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
            }



            // All walks share one index buffer; the line-list topology keeps them apart because
            // each line is its own index pair.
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
            // Indices are read as independent pairs, which matches the pairs written in Update.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
            context.Context.DrawIndexed(IndexBuffer.IndicesCount, 0, 0);
        }
    }
}
