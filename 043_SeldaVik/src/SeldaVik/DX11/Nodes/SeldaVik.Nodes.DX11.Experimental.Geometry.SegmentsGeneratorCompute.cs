/*
 * Generates random paths over the vertex connections of a connected connection builder, and writes
 * their positions as control points into a dynamic spline generator exposed through Splines. Each
 * Update sets the vertex count per spline and returns early when the node is disabled. Otherwise
 * it refreshes the builder, then starts each path at the start vertex and takes random neighbour
 * steps with a Random seeded from Seed, so output repeats for the same inputs. Every path writes
 * exactly as many points as the parameter labelled Segment Count, because a dead end repeats the
 * current position instead of ending the path.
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

using SeldaVik.Rendering;
using SeldaVik.Rendering.Splines;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SplineSegments", Category = "Geometry", SubCategory = "Connections", SystemName = "flt.dx11.sg.geom.splinesegments")]
    public class RndSplineSegmentsNode : SeldaVik.API.DX11.ISceneGraphNodeInstance, DX11.SceneGraph.ISplineGeometryObject
    {
        #region Node InterfaceImplementation
        private SeldaVik.API.INodeParameter<bool> enabled;
        private SeldaVik.API.INodeParameter<int> startVertex;
        private SeldaVik.API.INodeParameter<int> segmentCount;
        private SeldaVik.API.INodeParameter<int> seed;
        private SeldaVik.API.INodeParameter<int> pathcount;
        private SeldaVik.API.INodeParameter<bool> avoidrepath;
        private SeldaVik.API.INodeParameter<bool> preferup;
        private SeldaVik.API.INodeParameter<int> vertexPerSpline;

        SeldaVik.API.DX11.ISceneGraphNodeContainer container;

        ConnectionBuilderNode connectionBuilder;
        private DynamicSplineGenerator generator;

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<DX11.SceneGraph.ISplineGeometryObject>(this);
            this.container.AddHandler<IVertexTableDataReader>(false);

            this.enabled = container.CreateParameter<bool>("Enabled", true);
            this.startVertex = container.CreateParameter<int>("Start Vertex", 0);
            // Labelled Path Count but stored in segmentCount; it sets the number of paths, the
            // outer loop in Update.
            this.segmentCount = container.CreateParameter<int>("Path Count", 1);
            this.seed = container.CreateParameter<int>("Seed", 0);
            // Labelled Segment Count but stored in pathcount; it sets the number of points per
            // path.
            this.pathcount = container.CreateParameter<int>("Segment Count", 1);
            this.avoidrepath = container.CreateParameter<bool>("Avoid Repass", false);
            this.preferup = container.CreateParameter<bool>("Prefer Up", false);
            this.vertexPerSpline = container.CreateParameter<int>("Vertex Per Spline", 1);

            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.generator = new DynamicSplineGenerator(this.container.RenderDevice);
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
            // Applied before the Enabled check, so it still takes effect while the node is
            // disabled.
            this.generator.VertexCountPerSpline = this.vertexPerSpline.Value;
            // When disabled, the builder is not updated and the spline data written by the last
            // enabled Update stays in the generator.
            if (!this.enabled.Value) return;

            this.connectionBuilder.Update(parent, settings);

            var verts = this.connectionBuilder.Vertices;
            List<int> indices = new List<int>();
            var reader = new VertexConnectionReader(new VertexTriangleReader(this.connectionBuilder, this.connectionBuilder.ConnectionTable));
            Random rnd = new Random(this.seed.Value);

            // The first argument is points per path, the second is the path count, matching the
            // buffer written below: Segment Count 4 and Path Count 2 give 8 positions.
            this.generator.SetResolution(this.pathcount.Value,this.segmentCount.Value);
            List<Vector3> vertdata = new List<Vector3>();

            for (int si = 0; si < this.segmentCount.Value; si++)
            {
                var stp = this.startVertex.Value;
                // The start position counts as the first point, which is why the inner loop runs
                // one step fewer than the points per path.
                vertdata.Add(verts[stp]);
                for (int spi = 0; spi < (this.pathcount.Value-1); spi++)
                {
                    var range = reader.GetVertices(stp).ToArray();
                    if (this.preferup.Value)
                    {
                        // Prefer Up keeps only neighbours whose Y is at least the current Y;
                        // neighbours at equal height still qualify, so on a flat mesh nothing is
                        // dropped.
                        range = reader.GetVertices(stp).Where((ix) => { return verts[ix].Y >= verts[stp].Y; }).ToArray();
                    }
                    // On a dead end the current position is repeated and the current vertex stays
                    // the same, so every remaining point of that path repeats it; this keeps each
                    // path at a fixed point count.
                    if (range.Count() == 0) { vertdata.Add(verts[stp]); continue; }

                    int index = rnd.Next(0, range.Length);
                    var nextid = range[index];
                    
                    vertdata.Add(verts[nextid]);
                    stp = nextid;
                                            
                }
            }

            // All paths go to the generator in a single write, path after path in order.
            this.generator.WriteData(this.container.RenderContext, vertdata.ToArray());
        }


        public ISplineGenerator Splines { get { return generator; } }

        #endregion
    }

}
