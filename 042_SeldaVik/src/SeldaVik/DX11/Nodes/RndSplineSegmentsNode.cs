/*
 * Turns random walks over a connected vertex table into control points for splines. Update
 * refreshes the attached ConnectionBuilderNode, then for each of the "Path Count" walks records
 * the start vertex position followed by one position per step, and writes all of them to the
 * spline generator's position buffer. For a Segment Count of one or more, each walk writes exactly
 * that many positions, matching the resolution given to the generator, so a step with no usable
 * candidate repeats the current position instead of ending the walk. Consumers reach the result
 * through Splines.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Rendering.Splines;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SplineSegments",Category="Geometry",SubCategory="Connections", SystemName = "flt.dx11.sg.geom.splinesegments")]
    public class RndSplineSegmentsNode : ISceneGraphNodeInstance, ISplineGeometryObject
    {
        INodeParameter<bool> enabled;

        INodeParameter<int> startVertex;
        INodeParameter<int> segmentCount;
        INodeParameter<int> seed;
        INodeParameter<int> pathcount;
        INodeParameter<bool> avoidrepath;
        INodeParameter<bool> preferup;
        INodeParameter<int> vertexPerSpline;

        ISceneGraphNodeContainer container;

        ConnectionBuilderNode connectionBuilder;

        /// <summary>
        /// Created once in AssignContainer on the container's device; it holds the position buffer
        /// that Update writes and is exposed through Splines.
        /// </summary>
        DynamicSplineGenerator generator;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<ISplineGeometryObject>(this);
            container.AddHandler<IVertexTableDataReader>();
            enabled = container.CreateParameter("Enabled", true);
            startVertex = container.CreateParameter("Start Vertex", 0);
            segmentCount = container.CreateParameter("Path Count", 1);
            seed = container.CreateParameter("Seed", 0);
            pathcount = container.CreateParameter("Segment Count", 1);
            avoidrepath = container.CreateParameter("Avoid Repass", false);
            preferup = container.CreateParameter("Prefer Up", false);
            vertexPerSpline = container.CreateParameter("Vertex Per Spline", 1);
            container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            generator = new DynamicSplineGenerator(container.RenderDevice);
        }

        void Sink_SubObjectConnected(object instance)
        {
            // The cast requires the connected reader to be a ConnectionBuilderNode, since Update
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

            // Set before the Enabled check, so the per-spline vertex count follows its parameter
            // even while the node is disabled.
            generator.VertexCountPerSpline = vertexPerSpline.Value;

            // A disabled node keeps whatever positions were written last.
            if (!enabled.Value)
                return;
            
            connectionBuilder.Update(parent,settings);

            var verts = connectionBuilder.Vertices;

            List<int> indices = new List<int>();

            VertexTriangleReader builder = new VertexTriangleReader(connectionBuilder, connectionBuilder.ConnectionTable);
            VertexConnectionReader subreader = new VertexConnectionReader(builder);
            Random r = new Random(seed.Value);

            // Sizes the generator for Segment Count points on each of Path Count splines, the same
            // layout the loop below writes.
            generator.SetResolution(pathcount.Value, segmentCount.Value);

            var positions = new List<Vector3>();
            // With Path Count 2 and Segment Count 4, each walk adds its start position plus three
            // stepped positions, giving 8 positions in walk order.
            for (int i = 0; i < segmentCount.Value; i++)
            {
                int currentIndex = startVertex.Value;
                positions.Add(verts[currentIndex]);

                for (int k = 0; k < pathcount.Value-1; k++)
                {
                    int[] conns = subreader.GetVertices(currentIndex).ToArray();
                    // Prefer Up keeps only candidates at the same height (Y) as the current vertex
                    // or higher, so walks never step downward.
                    if (preferup.Value)
                    {
                        conns = conns.Where(ix => verts[ix].Y >= verts[currentIndex].Y).ToArray();
                    }

                    // Repeating the current position keeps each walk's count fixed, so later walks
                    // stay aligned with the generator's resolution.
                    if (conns.Count() == 0)
                    {
                        positions.Add(verts[currentIndex]);
                    }
                    else
                    {
                        int rndIndex = r.Next(0, conns.Length);
                        int rndVertex = conns[rndIndex];
                        positions.Add(verts[rndVertex]);

                        currentIndex = rndVertex;
                    }
                }
            }

            // Uploads the positions through the container's render context into the generator's
            // buffer.
            this.generator.PositionBuffer.WriteData(container.RenderContext,positions.ToArray());
        }

        public ISplineGenerator Splines
        {
            get { return generator; }
        }
    }
}
