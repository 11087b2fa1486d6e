/*
 * Builds a random walk over a connected builder's vertex graph and exposes it as line-list segment
 * geometry. AssignContainer binds the node, opens the IVertexTableDataReader slot and creates the
 * start vertex, seed, segment count and avoid-repass parameters. Connect and disconnect events set
 * or clear connectionBuilder. Update refreshes the builder and rebuilds the position buffer from
 * its vertices. It then walks neighbours found through a VertexConnectionReader, adding one index
 * pair per step. Draw renders the pairs as lines and needs Update to have created IndexBuffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "RandomSegment", Category = "Geometry", SubCategory = "Connections", SystemName = "flt.dx11.sg.geom.rndsegment")]
    public class RndSegmentNode : ISceneGraphNodeInstance, ISegmentGeometryObject
    {
        INodeParameter<int> startVertex;
        INodeParameter<int> seed;
        INodeParameter<int> pathcount;
        INodeParameter<bool> avoidrepath;
        ISceneGraphNodeContainer container;

        ConnectionBuilderNode connectionBuilder;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ISegmentGeometryObject>(this);

            this.container.AddHandler<IVertexTableDataReader>(false);

            //PARAMETERS BEGIN           
            startVertex = container.CreateParameter<int>("Start Vertex", 0);
            seed = container.CreateParameter<int>("Seed", 0);
            // Upper bound on walk steps; each step adds one segment, and the walk can stop earlier
            // when a vertex has no eligible neighbour.
            pathcount = container.CreateParameter<int>("Segment Count", 1);
            // When true, the walk never steps onto a vertex it has already visited.
            avoidrepath = container.CreateParameter<bool>("Avoid Repass", false);
            //PARAMETERS END

            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        void Sink_SubObjectConnected(object instance)
        {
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

            connectionBuilder.Update(parent, settings);

            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
                IndexBuffer.Dispose();
            }

            var vertices = connectionBuilder.Vertices;

            //Buffers
            this.PositionBuffer = FeralTic.DX11.Resources.DX11StructuredBuffer.CreateImmutable(this.container.RenderDevice, connectionBuilder.Vertices.ToArray());

            // random segments      
            List<int> tris = new List<int>();

            // Neighbours of a vertex are derived from the triangles found through the builder's
            // connection table.
            VertexConnectionReader conn = new VertexConnectionReader(new VertexTriangleReader(connectionBuilder, connectionBuilder.ConnectionTable));

            // Random is reseeded on every Update, so the same seed, start vertex, count and graph
            // give the same walk each frame.
            Random rnd = new Random(seed.Value);
            int current = startVertex.Value;

            //Unranged
            if (!avoidrepath.Value)
                for (int i = 0; i < pathcount.Value; i++)
                {
                    // Picks uniformly among all neighbours, so the walk may go back and forth
                    // along one edge. Example: with neighbours {4,7,9}, rnd.Next(0,3) returns 0, 1
                    // or 2 and selects one of them; the pair current,next is added and the walk
                    // moves on.
                    int[] test = conn.GetVertices(current).ToArray();
                    // A vertex with no neighbours ends the walk early, leaving fewer pairs than
                    // Segment Count.
                    if (test.Length == 0)
                        break;
                    int next_ind = rnd.Next(0, test.Length);
                    int next = test[next_ind];
                    tris.Add(current);
                    tris.Add(next);

                    current = next;
                }
            //No-Repass
            else
            {
                // passed records every visited vertex, starting with the start vertex, so the walk
                // cannot return to it.
                List<int> passed = new List<int>();
                passed.Add(current);

                for (int i = 0; i < pathcount.Value; i++)
                {
                    // Neighbours already in passed are filtered out. Since each step reaches a new
                    // vertex, this branch yields at most one segment fewer than the number of
                    // distinct vertices reachable.
                    int[] test = conn.GetVertices(current).Where(idtest => !passed.Contains(idtest)).ToArray();
                    if (test.Length == 0)
                        break;
                    int next_ind = rnd.Next(0, test.Length);
                    int next = test[next_ind];
                    tris.Add(current);
                    tris.Add(next);

                    current = next;
                    passed.Add(current);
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
