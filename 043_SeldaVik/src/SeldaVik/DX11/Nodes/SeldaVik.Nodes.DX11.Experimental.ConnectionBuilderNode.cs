/*
 * Builds a vertex adjacency table on the CPU from the triangles of a connected geometry generator,
 * and exposes it through the vertex table reader interface. Three things mark the table for
 * rebuilding: connecting a generator, a rebuild request from that generator, or the first update.
 * Update then runs the generator once, collects the positions and the flattened triangle indices,
 * and hands them to the connection factory. A guard flag is cleared at each frame start, so only
 * the first Update call in a frame does any work and several downstream nodes can share one
 * builder. ConnectionTable, Read and Vertices depend on an Update that ran with a generator
 * attached; before that, the tables and the vertex list are unset.
 */
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.Mathematics;
using FeralTic.DX11.Resources;
using System;
using System.Linq;
using System.Collections.Generic;

using FeralTic.DX11;

using SeldaVik.API.Nodes.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Geometry;
using SeldaVik.Rendering;


namespace SeldaVik.DX11.Nodes
{
    
    [SceneGraphNode(Name = "ConnectionBuilder", Category = "Geometry", SubCategory = "CPU", SystemName = "flt.dx11.sg.geom.connectionbuilder")]
    public class ConnectionBuilderNode : ISceneGraphNodeInstance, IVertexTableDataReader
    {
        private DX11.SceneGraph.IGeometryGenerator generator;
        
        private VertexConnectionOffsetTables tables;
        
        #region Node Implementation
        /// <summary>
        /// Starts true so that the first Update with a generator forces a build even if no rebuild
        /// was requested.
        /// </summary>
        private bool invalidate = true;
        private ISceneGraphNodeContainer container;
        private bool rebuild = false;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;            
            // Frame-start notification is what clears the per-frame guard checked in Update.
            this.container.Context.OnBeginFrame += OnBeginFrame;
            this.container.BindInterface<IVertexTableDataReader>(this);

            this.container.AddHandler<DX11.SceneGraph.IGeometryGenerator>(false);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.invalidate = true;
        }

        private bool updated = false;
        private void OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is DX11.SceneGraph.IGeometryGenerator) 
            { 
                this.generator = (DX11.SceneGraph.IGeometryGenerator)instance;
                // A rebuild request only sets the flag; the actual regeneration waits for the next
                // Update that passes the per-frame guard.
                this.generator.RebuildRequested += RebuildRequested;
                this.rebuild = true;
            }
        }

        private void RebuildRequested(object sender, EventArgs e)
        {
            rebuild = true;
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is DX11.SceneGraph.IGeometryGenerator) 
            { 
                // The generator is unhooked before the reference is dropped, but the tables and
                // vertices from the last build are kept and stay readable.
                this.generator.RebuildRequested -= RebuildRequested;
                this.generator = null;
            }        
        }
        
        public void Dispose()
        {}

        public void Update(DX11.Interfaces.IRenderObject parent,DX11.SceneGraph.SceneGraphSettings settings )
        {
            if (settings == null) return;
            // After the first call in a frame, calls from other consumers return at once until
            // OnBeginFrame resets the flag.
            if (updated) return;

            updated = true;

            // The generator is updated before the rebuild check, so Generate below works from its
            // current state.
            if(generator!=null) generator.Update(parent,settings);

            if (this.invalidate)
            {
                this.invalidate = false;                
                this.rebuild = true;
            }

            if (this.rebuild && generator != null)
            {
                this.vertices = new List<Vector3>();
                var indices = new List<int>();
                // Only positions are kept; the normal and texture coordinate passed to the first
                // callback are ignored. Each triangle adds its three indices in order, so a mesh
                // of 2 triangles yields a flat index array of length 6.
                generator.Generate((p, n, u) =>
                {
                    this.vertices.Add(p);
                }, (i3) => 
                {
                    indices.Add(i3.X);
                    indices.Add(i3.Y);
                    indices.Add(i3.Z);
                });

                // The vertex list is replaced, not appended to, so the table always describes only
                // the latest generated mesh.
                this.tables = VertexConnectionFactory.BuildVertexConnections(indices.ToArray(), this.vertices.Count);
                this.rebuild = false;
            }
        }

        #endregion

        #region TableConnectionBuilder
        public Int3[] ConnectionTable
        {
            get { return this.tables.ConnectionTable; }
        }

        public OffsetCountPair Read(int vertexID)
        {
            return this.tables.Read(vertexID);
        }

        private List<Vector3> vertices;

        public List<Vector3> Vertices
        {
            get { return this.vertices; }
        }
#endregion
    }

}
