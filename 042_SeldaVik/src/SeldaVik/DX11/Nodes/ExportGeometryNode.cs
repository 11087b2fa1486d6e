/*
 * Writes the geometry reaching this compute modifier to a Wavefront OBJ text file when the Do Save
 * bang fires. AssignContainer creates the Do Save and Path parameters, and the bang only sets a
 * flag. The export happens on the next Modify call: it copies the GPU position, normal, index and
 * count buffers into staging buffers, maps them, formats v, vn and f lines, writes the file and
 * clears the flag. Connect and disconnect events from the sink keep track of a downstream
 * modifier.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "ObjExporter", Category = "Geometry", SubCategory = "Compute",
                        SystemName = "flt.dx11.sg.csg.export")]
    public class ExportGeometryNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        private ISceneGraphNodeContainer container;
        private IComputeModifierObject modifier;
		private bool invalidate=false;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            this.container.AddHandler<IComputeModifierObject>(false);
            this.container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

			dosave=container.CreateParameter<bool>("Do Save",false).SetBoolBehaviour(BoolBehaviour.Bang);
            // The bang only raises a flag, so the GPU readback runs later inside Modify, which is
            // handed the parent geometry.
            dosave.ValueChanged += (object sender, EventArgs args) => invalidate = true;
			path=container.CreateParameter<string>("Path","").SetStringType(StringType.File);
        }

        /// <summary>
        /// Keeps the most recently connected IComputeModifierObject.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = (IComputeModifierObject)instance;
            }
        }

        /// <summary>
        /// Any disconnected IComputeModifierObject clears the field, whichever one was stored.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeModifierObject)
            {
                modifier = null;
            }
        }


        public void Dispose()
        {
        }

        public bool IsInPlace
        {
            get { return true; }
        }


        public void Modify(IComputeGeometryObject parent, 
                                   IComputeModifierObject parentmodifier, 
                                   SceneGraphSettings settings)
        {
			// With no pending save, Modify does nothing and the geometry passes through unchanged.
			if (invalidate)
	        {
		        DX11StructuredBuffer pos = parent.Geometry.Vertices.PositionBuffer.AsStaging();
		        DX11StructuredBuffer nrm = parent.Geometry.Vertices.PositionBuffer.AsStaging();
		        DX11StructuredBuffer idx = parent.Geometry.Indices.IndexReadBuffer.AsStaging();

		        var gStore = parent.Geometry;

		        var context = container.RenderContext;

		        // Default GPU buffers cannot be mapped for reading, so their contents are first
		        // copied into CPU-readable staging buffers.
		        context.Context.CopyResource(parent.Geometry.Vertices.PositionBuffer.Buffer, pos.Buffer);
		        context.Context.CopyResource(parent.Geometry.Vertices.NormalsBuffer.Buffer, nrm.Buffer);
		        context.Context.CopyResource(parent.Geometry.Indices.IndexReadBuffer.Buffer, idx.Buffer);

		        StringBuilder p = new StringBuilder();
		        StringBuilder n = new StringBuilder();
		        StringBuilder tris = new StringBuilder();

		        // The vertex and index counts also live in GPU buffers, so each is copied to its
		        // own staging buffer and read back as a single int.
		        var vertexcount = DX11RawBuffer.CreateStaging(gStore.Vertices.VertexCountBuffer);
		        var indexcount = DX11RawBuffer.CreateStaging(gStore.Indices.IndexCountBuffer);

		        context.Context.CopyResource(parent.Geometry.Vertices.VertexCountBuffer.Buffer, vertexcount.Buffer);
		        context.Context.CopyResource(parent.Geometry.Indices.IndexCountBuffer.Buffer, indexcount.Buffer);

		        var vcStream = vertexcount.MapForRead(context);
		        // Only the first int of each count buffer is read; vcnt bounds the vertex loop and
		        // icnt bounds the face loop.
		        int vcnt = vcStream.Read<int>();
		        vertexcount.Unmap(context);

		        var icStream = indexcount.MapForRead(context);
		        int icnt = icStream.Read<int>();
		        indexcount.Unmap(context);

		        var posStream = pos.MapForRead(context);
		        var nrmStream = nrm.MapForRead(context);
		        var idxStream = idx.MapForRead(context);


		        // Each iteration reads one Vector3 from each stream, so both streams advance
		        // together and vertex i's position and normal land on matching lines.
		        for (int i = 0; i < vcnt; i++)
		        {
			        var vt = posStream.Read<Vector3>();
			        var vn = nrmStream.Read<Vector3>();

			        // Positions and normals go into separate builders so all "v" lines come before
			        // all "vn" lines, followed by the faces. Numbers are formatted with the invariant
			        // culture.
			        p.AppendLine("v " + vt.X.ToString(CultureInfo.InvariantCulture) + " " + vt.Y.ToString(CultureInfo.InvariantCulture) + " " + vt.Z.ToString(CultureInfo.InvariantCulture));
			        n.AppendLine("vn " + vn.X.ToString(CultureInfo.InvariantCulture) + " " + vn.Y.ToString(CultureInfo.InvariantCulture) + " " + vn.Z.ToString(CultureInfo.InvariantCulture));
		        }


		        // Each iteration consumes four ints: three corner indices and a fourth value that
		        // is read only to advance the stream.
		        for (int i = 0; i < icnt; i++)
		        {
			        int ix = idxStream.Read<int>();
			        int iy = idxStream.Read<int>();
			        int iz = idxStream.Read<int>();
			        var ic = idxStream.Read<int>();
			        // OBJ indices start at 1, so zero-based GPU indices 0, 1, 2 are written as f 1
			        // 2 3.
			        ix = ix + 1;
			        iy = iy + 1;
			        iz = iz + 1;

			        tris.AppendLine("f " + ix + " " + iy + " " + iz);
		        }



		        // The blank lines separate the v block from the vn block and the vn block from the
		        // faces.
		        p.AppendLine();
		        n.AppendLine();

		        // The staging buffers are unmapped before they are disposed in the finally block.
		        pos.Unmap(context);
		        nrm.Unmap(context);
		        idx.Unmap(context);


		        try
		        {
			        // Path.Combine with a single argument returns that same path, so the file goes
			        // exactly where Path points, and WriteAllText creates or overwrites it.
			        System.IO.File.WriteAllText(System.IO.Path.Combine(path.Value), p.ToString()+n.ToString()+tris.ToString());
		        }
		        finally
		        {
			        // The finally block releases all five staging buffers even if the file write
			        // throws.
			        pos.Dispose();
			        nrm.Dispose();
			        idx.Dispose();
			        vertexcount.Dispose();
			        indexcount.Dispose();
		        }

				// Clearing the flag makes each bang produce one export.
				invalidate = false;
	        }
        }

        #region delegates and event raising
        protected void RaiseDummy()
        {
            if (PreModify != null)
                PreModify(this, null);

            if (PostModify != null)
                PostModify(this, null);
        }

        public event EventHandler<IComputeGeometryObject> PreModify;

        public event EventHandler<IComputeGeometryObject> PostModify;
        #endregion


        /// <summary>
        /// Bang parameter; only its ValueChanged event is used, to set invalidate.
        /// </summary>
        private INodeParameter<bool> dosave;
        private INodeParameter<string> path;
    }
}
