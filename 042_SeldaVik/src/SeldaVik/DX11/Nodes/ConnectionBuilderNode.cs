/*
 * Collects triangle geometry from a connected CPU generator and builds per-vertex connection
 * tables from it, which other nodes read through the IVertexTableDataReader binding. On connection
 * the generator is stored and its rebuild requests are subscribed, and each request marks the
 * tables stale. Update runs once per frame, guarded by a flag that is reset at frame start. It
 * first updates the generator and then, only while a rebuild is pending, regenerates positions and
 * indices and rebuilds the tables. Vertices, ConnectionTable and Read return what the last rebuild
 * produced.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Resources;
using SharpDX;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ConnectionBuilder", Category = "Geometry", SubCategory = "CPU", SystemName = "flt.dx11.sg.geom.connectionbuilder")]
    public class ConnectionBuilderNode : ISceneGraphNodeInstance, IVertexTableDataReader
    {
        private ISceneGraphNodeContainer container;
        private IGeometryGenerator generator;

        private VertexConnectionOffsetTables tables;

        private bool invalidate = true;
        private bool rebuild = false;

        private bool updated = false;

        /// <summary>
        /// Positions from the last rebuild; null until the first rebuild with a connected
        /// generator.
        /// </summary>
        private List<Vector3> vertices;

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.Context.OnBeginFrame += this.OnBeginFrame;
            this.container.BindInterface<IVertexTableDataReader>(this);
            this.container.AddHandler<IGeometryGenerator>(false);
            this.container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;
            this.invalidate = true;
        }

        private void OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryGenerator)
            {
                this.generator = (IGeometryGenerator)instance;
                this.generator.RebuildRequested += this.RebuildRequested;
                // A newly connected generator forces a rebuild on the next Update.
                this.rebuild = true;
            }
        }
        private void RebuildRequested(object sender, EventArgs e)
        {
            this.rebuild = true;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryGenerator)
            {
                // The handler is removed before the reference is cleared, so the old generator no
                // longer sets this node's rebuild flag.
                this.generator.RebuildRequested -= this.RebuildRequested;
                this.generator = null; 
            }
        }
        public void Dispose()
        {

        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (settings == null) { return; }
            if (this.updated) { return; }
            this.updated = true;

            if (this.generator != null)
            {
                this.generator.Update(parent, settings);
            }

            // The initial invalidate only turns into a pending rebuild. It is cleared even with no
            // generator connected, while rebuild stays pending until a generator appears.
            if (this.invalidate)
            {
                this.invalidate = false;
                this.rebuild = true;
            }

            if (this.rebuild && this.generator != null)
            {
                // New lists are made on each rebuild, so a list returned earlier by Vertices is
                // not changed by a later rebuild.
                this.vertices = new List<Vector3>();
                var indices = new List<int>();

                // Normals and texture coordinates are dropped. Each triangle is flattened into
                // three consecutive indices, so two triangles give a six-entry index array.
                this.generator.Generate((SharpDX.Vector3 p, SharpDX.Vector3 n, SharpDX.Vector2 u) => this.vertices.Add(p), (Int3 i3) => { indices.Add(i3.X); indices.Add(i3.Y); indices.Add(i3.Z); });
                // The vertex count tells the factory how many vertices the flat index array refers
                // to.
                tables = VertexConnectionFactory.BuildVertexConnections(indices.ToArray(), this.vertices.Count);

                rebuild = false;
            }

        }


        public Int3[] ConnectionTable
        {
            get { return this.tables.ConnectionTable; }
        }

        /// <summary>
        /// Returns the offset/count pair stored for this vertex in the tables from the last
        /// rebuild.
        /// </summary>
        public OffsetCountPair Read(int vertexID)
        {
            return this.tables.Read(vertexID);
        }


        public List<Vector3> Vertices
        {
            get { return this.vertices; }
        }
    }
}
