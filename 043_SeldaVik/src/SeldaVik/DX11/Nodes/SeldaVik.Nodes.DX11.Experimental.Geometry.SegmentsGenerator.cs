/*
 * Builds random paths of line segments across the vertex connections of a connected connection
 * builder, and draws them as a line list. Each Update refreshes the builder and uploads its vertex
 * positions to a new immutable structured buffer. It then walks random paths from the start vertex
 * using a Random seeded by the Seed parameter, and uploads each step as a pair of indices into a
 * new immutable index buffer. Because the Random is re-seeded on every Update, the same parameters
 * and mesh give the same paths every frame. Draw only sets the line-list topology and issues the
 * indexed draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11.Resources;
using FeralTic.DX11;


using SeldaVik.API.DX11;
using SeldaVik.API.Nodes.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using SharpDX.Mathematics;
using SharpDX;
using SharpDX.D3DCompiler;

using FeralTic.DX11.Compute;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Runtime;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.DX11.Geometry;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "RandomSegments", Category = "Geometry", SubCategory = "Connections", SystemName = "flt.dx11.sg.geom.rndsegments")]
    public class RndSegmentsNode : SeldaVik.API.DX11.ISceneGraphNodeInstance, SeldaVik.DX11.Interfaces.ISegmentGeometryObject
    {
        #region Node InterfaceImplementation
        /// <summary>
        /// The parameter labelled Path Count is stored in segmentCount and sets the number of
        /// paths; the one labelled Segment Count is stored in pathcount and sets the steps per
        /// path.
        /// </summary>
        SeldaVik.API.INodeParameter<int> startVertex;
        SeldaVik.API.INodeParameter<int> segmentCount;
        SeldaVik.API.INodeParameter<int> seed;
        SeldaVik.API.INodeParameter<int> pathcount;
        SeldaVik.API.INodeParameter<bool> avoidrepath;
        SeldaVik.API.INodeParameter<bool> preferup;
        SeldaVik.API.DX11.ISceneGraphNodeContainer container;

        ConnectionBuilderNode connectionBuilder;


        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ISegmentGeometryObject>(this);
            this.container.AddHandler<IVertexTableDataReader>(false);

            this.startVertex = container.CreateParameter<int>("Start Vertex", 0);
            this.segmentCount = container.CreateParameter<int>("Path Count", 1);
            this.seed = container.CreateParameter<int>("Seed", 0);
            this.pathcount = container.CreateParameter<int>("Segment Count", 1);
            this.avoidrepath = container.CreateParameter<bool>("Avoid Repass", false);
            this.preferup = container.CreateParameter<bool>("Prefer Up", false);
            
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IVertexTableDataReader) { this.connectionBuilder = (ConnectionBuilderNode)instance; }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IVertexTableDataReader) { this.connectionBuilder = null; }
        }

        public void Dispose()
        {

        }

        #endregion

        #region Node Interface Implementation

        public void Update(IRenderObject parent, DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (settings == null) return;
            if (connectionBuilder == null) return;
            // The builder's own per-frame guard makes this call cheap if another consumer already
            // updated it this frame.
            this.connectionBuilder.Update(parent, settings);

            // Both buffers are recreated on every Update, so the previous pair is released first.
            if (PositionBuffer != null)
            {
                this.PositionBuffer.Dispose();
                this.IndexBuffer.Dispose();
            }
            var verts = this.connectionBuilder.Vertices;
            this.PositionBuffer = FeralTic.DX11.Resources.DX11StructuredBuffer.CreateImmutable<Vector3>(this.container.RenderDevice, this.connectionBuilder.Vertices.ToArray());

            List<int> indices = new List<int>();
            // The reader yields the neighbouring vertex ids of a given vertex, taken from the
            // builder's connection table.
            var reader = new VertexConnectionReader(new VertexTriangleReader(this.connectionBuilder, this.connectionBuilder.ConnectionTable));
            Random rnd = new Random(this.seed.Value);

            // Without Avoid Repass, each step picks any neighbour with equal chance, so a path may
            // step back onto a vertex it just left. Every path restarts at the start vertex; for
            // example, Path Count 2 and Segment Count 3 give 2 × 3 = 6 edges and 12 indices.
            if(!this.avoidrepath.Value)
            {
                for (int si = 0; si < this.segmentCount.Value; si++)
                {
                    var stp = this.startVertex.Value;
                    for (int spi = 0; spi < this.pathcount.Value; spi++)
                    {
                        var range = reader.GetVertices(stp).ToArray();
                        // Next(0, n) returns a value from 0 to n - 1, so the pick is always a
                        // valid position in the neighbour array.
                        int index = rnd.Next(0, range.Length);
                        var nextid = range[index];
                        indices.Add(stp);
                        indices.Add(nextid);
                        stp = nextid;
                    }
                }                
            }
            else
            {
                for (int si = 0; si < this.segmentCount.Value; si++)
                {
                    var stp = this.startVertex.Value;
                    // Each path keeps its own visited list, seeded with the start vertex.
                    var passed = new List<int>();
                    passed.Add(stp);
                    for (int spi = 0; spi < this.pathcount.Value; spi++)
                    {                        
                        // Already visited neighbours are filtered out; the list lookup is linear,
                        // so the cost of each step grows with path length.
                        var range = reader.GetVertices(stp).Where((idtest) => { return !passed.Contains(idtest); }).ToArray();
                        // A dead end ends this path early, so it can have fewer edges than Segment
                        // Count; the remaining paths still run.
                        if (range.Length == 0) break;
                        
                        int index = rnd.Next(0, range.Length);
                        var nextid = range[index];
                        indices.Add(stp);
                        indices.Add(nextid);
                        stp = nextid;
                        passed.Add(stp);
                    }
                }
            }

            // Two indices per edge, matching the line-list topology set in Draw.
            this.IndexBuffer = FeralTic.DX11.Resources.DX11IndexBuffer.CreateImmutable(this.container.RenderDevice, indices.ToArray());

        }

        public DX11StructuredBuffer PositionBuffer { get; private set; }
        public DX11IndexBuffer IndexBuffer { get; private set; }
                
        public void Draw(RenderContext context)
        {
                context.Context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.LineList;
                // IndicesCount is twice the number of generated edges.
                context.Context.DrawIndexed(this.IndexBuffer.IndicesCount, 0, 0);
        }
        #endregion
    }

}
