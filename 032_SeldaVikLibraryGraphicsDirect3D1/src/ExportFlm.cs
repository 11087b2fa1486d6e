/*
 * Writes a spread of geometries, each paired with an Int3 tag, to the file at path as a compressed
 * byte array built by FlareMeshWriter.WriteArrayCompressed. The normal, texture coordinate,
 * tangent and compression choices are packed into export options first. The method returns true
 * only once the bytes have been written.
 */
using System;
using System.IO;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SharpDX;


namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class ExportFlm
	{
		private Direct3D11GraphicsDevice graphicsDevice;

		public ExportFlm(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
			this.graphicsDevice = graphicsDevice;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.geometry.exportflm", "MeshExporter", "Direct3D11", SubCategory = "Geometry", Author = "devauthor", Help = "")]
		[Operator(true)]
		[FlowControl("Apply")]
		public bool ObjExporter(
			[StringType(StringType.FileSave)] string path,
			Spread<Geometry> geometry,
			Spread<Int3> tag,
			FlareMeshWriter.AttributeGeneration normalsMode = FlareMeshWriter.AttributeGeneration.GenerateIfMissing,
			FlareMeshWriter.AttributeGeneration texcoordMode = FlareMeshWriter.AttributeGeneration.UseExistingOrIgnore,
			FlareMeshWriter.AttributeGeneration tangentMode = FlareMeshWriter.AttributeGeneration.UseExistingOrIgnore,
			FlareMeshWriter.Compressor compressor = FlareMeshWriter.Compressor.None,
			MeshProcUtils.NormalsFlags normalFlags = MeshProcUtils.NormalsFlags.Area)
		{
			// With a null geometry spread nothing is written and the result is false.
			if(geometry != null)
			{
				for(int i = 0; i < geometry.SliceCount; i++)
				{
					// A single null slice aborts the whole export before any file is touched.
					if (geometry[i] == null) { return false; }
				}

				// Bounding generation is always forced on. The other options come straight from
				// the parameters.
				var info = new FlareMeshWriter.MeshExportOptions()
				{
					compressor = compressor,
					ForceBoundingGeneration = true,
					normalFlags = normalFlags,
					normals = normalsMode,
					tangents = tangentMode,
					texCoord = texcoordMode
				};

				var bytes = FlareMeshWriter.WriteArrayCompressed(graphicsDevice, geometry, tag, info);
				// WriteAllBytes creates or overwrites the file. I/O exceptions are not caught here
				// and reach the caller.
				System.IO.File.WriteAllBytes(path, bytes);
				return true;
			}

			return false;
			
		}

	}
}
