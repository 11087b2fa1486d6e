/*
 * Reads a geometry's triangle indices, positions and optional texture coordinates back from the
 * GPU. It can also compute per-vertex normals on the CPU, then writes everything as Wavefront OBJ
 * text. Each section is built into its own StringBuilder. The face loop then refers to a vertex,
 * its texture coordinate and its normal by the same 1-based number, so the three lists line up one
 * entry per vertex. The triangle count comes either from a GPU buffer or from the index view.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;


namespace SeldaVik.Library.Graphics.Direct3D11
{
#pragma warning disable 0282
    [ServiceImporter]
    public class ExportObj
    {
        /// <summary>
        /// Supplies the GraphicsContext whose readback pipeline copies GPU buffers and scalars to
        /// CPU arrays for export.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        public ExportObj(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.exportobj", "ObjExporter", "Direct3D11", SubCategory = "Geometry",
            Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public unsafe bool ObjExporter([StringType(StringType.FileSave)] string path, Geometry geometry, bool exportNormals = true,
            bool exportTexCoord = true, bool flipFaces = true, bool genNormals = false, MeshProcUtils.NormalsFlags normalFlags = MeshProcUtils.NormalsFlags.Angle)
        {
            // Without geometry or an index buffer nothing is written and false is returned, so
            // callers can tell no file was produced.
            if (geometry == null)
                return false;
            if (!geometry.IndexBufferView.HasValue)
                return false;

            int vertexCount = 0;
            int triCount = 0;
            StringBuilder vertexBuilder = new StringBuilder();
            StringBuilder faceBuilder = new StringBuilder();
            StringBuilder normalBuilder = new StringBuilder();
            StringBuilder texCoordBuilder = new StringBuilder();

            // When the index count lives in a GPU buffer, it is read back from IndexCountLocation
            // in DispatchBuffer; otherwise the count stored on the view is used.
            if (geometry.IndexBufferView.Value.IndicesView.IsInGpuBuffer)
            {
                triCount = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadScalarDebug<int>(geometry.IndexBufferView.Value.IndicesView.DispatchBuffer, geometry.IndexBufferView.Value.IndicesView.IndexCountLocation);
            }
            else
            {
                triCount = geometry.IndexBufferView.Value.IndicesView.IndexCount;
            }


            // Converts indices to triangles by integer division: 36 indices give 12 triangles, and
            // a count such as 37 also gives 12.
            triCount /= 3;

            vertexCount = geometry.ReadVertexCountDebug(graphicsDevice.GraphicsContext);

            // Reading the index buffer as Int3 makes each element one triangle, so the face loop
            // can index it by triangle number.
            Int3[] indices = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(geometry.IndexBufferView.Value.Buffer);
            RawBufferReadView posView;
            Vector3[] pos = null;



            // Only the first vertexCount positions are written. The invariant culture keeps '.' as
            // the decimal separator whatever the machine's locale.
            if (geometry.TryGetReadView("POSITION", out posView))
            {
                pos = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posView.ParentBuffer);
                for (int i = 0; i < vertexCount; i++)
                {
                    Vector3 p = pos[i];
#pragma warning restore 0282
                    vertexBuilder.AppendLine("v " + p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture) + " " + p.Z.ToString(CultureInfo.InvariantCulture));
                }
            }

            RawBufferReadView texCoordView;


            // The non-short-circuit & always runs TryGetReadView, so texCoordView is assigned even
            // when exportTexCoord is false; the face loop tests that variable again.
            if (geometry.TryGetReadView("TEXCOORD", out texCoordView) & exportTexCoord)
            {
                Vector2[] texBuffer = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector2>(texCoordView.ParentBuffer);
                for (int i = 0; i < vertexCount; i++)
                {
                    Vector2 t = texBuffer[i];
#pragma warning restore 0282
                    texCoordBuilder.AppendLine("vt " + t.X.ToString(CultureInfo.InvariantCulture) + " " + t.Y.ToString(CultureInfo.InvariantCulture));
                }
            }


            // The fixed statements pin the index, position and normal arrays so their addresses
            // stay valid while ComputeNormals writes one normal per vertex into calcNormals.
            if (genNormals)
            {
                Vector3[] calcNormals = new Vector3[vertexCount];
                fixed (Int3* id = &indices[0])
                fixed (Vector3* vd = &pos[0])
                fixed (Vector3* nd = &calcNormals[0])
                {
                    MeshProcUtils.ComputeNormals((IntPtr)id, indices.Length, (IntPtr)vd, (int)normalFlags, (IntPtr)nd);
                }

                for (int i = 0; i < vertexCount; i++)
                {
                    Vector3 n = calcNormals[i];
#pragma warning restore 0282
                    normalBuilder.AppendLine("vn " + n.X.ToString(CultureInfo.InvariantCulture) + " " + n.Y.ToString(CultureInfo.InvariantCulture) + " " + n.Z.ToString(CultureInfo.InvariantCulture));
                }
            }






            for (int i = 0; i < triCount; i++)
            {
                Int3 index = indices[i];
                int indexX = index.X;
                int indexY, indexZ;
                // Swapping the second and third corners reverses the winding: indices (0,1,2)
                // become "f 1 3 2".
                if (flipFaces)
                {
                    indexY = index.Z;
                    indexZ = index.Y;
                }
                else
                {
                    indexY = index.Y;
                    indexZ = index.Z;
                }
                // OBJ numbers vertices from 1, so each 0-based buffer index is shifted by one.
                indexX++;
                indexY++;
                indexZ++;
#pragma warning restore 0282
                string indexXstring = indexX.ToString();
                string indexYstring = indexY.ToString();
                string indexZstring = indexZ.ToString();
                bool written = false;
                // Texture coordinates share the vertex number, so corner 3 becomes "3/3".
                if ((texCoordView != null) & exportTexCoord)
                {
                    indexXstring = indexXstring + "/" + indexXstring;
                    indexYstring = indexYstring + "/" + indexYstring;
                    indexZstring = indexZstring + "/" + indexZstring;
                    written = true;
                }
                // Normals also reuse the vertex number. With texture coordinates a corner becomes
                // "3/3/3"; without them the extra slash gives "3//3".
                if (genNormals & exportNormals)
                {
                    if (!written)
                    {
                        indexXstring += "/";
                        indexYstring += "/";
                        indexZstring += "/";
                    }
                    indexXstring = indexXstring + "/" + indexX.ToString();
                    indexYstring = indexYstring + "/" + indexY.ToString();
                    indexZstring = indexZstring + "/" + indexZ.ToString();
                }


                // The "f" line uses the index strings built above, which reference texture
                // coordinates and normals only when they are exported.
                faceBuilder.AppendLine("f " + indexXstring
                    + " " + indexYstring + " " + indexZstring); ;
            }

            // The file is written as positions, then texture coordinates, then normals, then faces;
            // StringBuilders not listed here never reach the file.
            File.WriteAllText(path, vertexBuilder.ToString() + texCoordBuilder.ToString() + (exportNormals ? normalBuilder.ToString() : "") + faceBuilder.ToString());;
            // Reached only after File.WriteAllText, which replaces any existing file at path; its
            // I/O exceptions are not caught here.
            return true;
        }
    }
}
