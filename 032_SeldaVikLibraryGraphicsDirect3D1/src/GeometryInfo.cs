/*
 * Answers queries about an existing Geometry: picking or splitting subsets, its bounding box, a
 * named buffer read view, the index buffer read view, and vertex and index counts. The static
 * functions need only the geometry. Vertex and index counts go through GeometryInfoDevice because
 * they read through the device's graphics context. The bounding-box, buffer and count queries
 * accept a null geometry and answer with isValid false, a null view or a zero count.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using System.ComponentModel.Composition;
using SeldaVik.Core.Maths;
using SharpDX;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[FunctionLibrary("Geom info")]
	public static class GeometryInfo
	{
		[Metadata("flt.library.graphics.direct3d11.geometry.assignsubset", "AssignSubset", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public static Geometry AssignSubset(Geometry geometry, int subsetIndex)
		{
			return geometry.GetSubset(subsetIndex);
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.splitsubset", "SplitSubsets", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public static void SplitSubsets(Geometry geometry, ref Spread<Geometry> geometries)
		{
			// With more than one subset, the spread gets one slice per subset: SubsetCount 3
			// resizes it to 3 and fills slices 0, 1 and 2. With zero or one subset, the whole
			// geometry goes out as a single slice.
			if (geometry.SubsetCount > 1)
			{
				geometries.SliceCount = geometry.SubsetCount;
				for (int i = 0; i < geometry.SubsetCount; i++)
				{
					geometries[i] = geometry.GetSubset(i);
				}
			}
			else
			{
				geometries.SliceCount = 1;
				geometries[0] = geometry;
			}
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.boundingbox.get", "BoundingBox", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public static BoundingBox GetBoundingBox(Geometry geometry, out bool isValid)
		{
			if (geometry != null)
			{
				// The bounding box is optional on a geometry; without one, or without a geometry,
				// the caller gets isValid false and a default box.
				BoundingBox? boundingBox = geometry.BoundingBox;
				if (boundingBox.HasValue)
				{
					isValid = true;
					return geometry.BoundingBox.Value;
				}
			}
			isValid = false;
			return default(BoundingBox);
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.readview.get", "BufferReadView", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public static void GetBuffer(Geometry geometry, out RawBufferReadView output, out bool isValid, string name = "POSITION")
		{
			if (geometry != null)
			{
				// name selects the buffer and is POSITION unless given; isValid is whatever
				// TryGetReadView reports.
				isValid = geometry.TryGetReadView(name, out output);
			}
			else
			{
				isValid = false;
				// Out parameters must be assigned on every path, so a null geometry yields an
				// explicit null view.
				output = null;
			}
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.indexreadview.get", "IndexBufferReadView", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public static void GetIndexBuffer(Geometry geometry, out RawBufferReadView output, out bool isValid)
		{
			if (geometry != null)
			{
				isValid = geometry.TryGetIndexBufferReadView(out output);
			}
			else
			{
				isValid = false;
				output = null;
			}
		}
	}
	[ServiceImporter()]
	public class GeometryInfoDevice
	{
		private Direct3D11GraphicsDevice device;

		public GeometryInfoDevice(Direct3D11GraphicsDevice device)
		{
			// Kept only for its GraphicsContext, which both count methods read through.
			this.device = device;
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.vertexcount.get", "VertexCount", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public void GetVertexCount(Geometry geometry, out int count)
		{
			if (geometry != null)
			{
				// The count is read back through the device's graphics context each call, not
				// taken from a stored value.
				count = geometry.ReadVertexCountDebug(device.GraphicsContext);
			}
			else
			{
				count = 0;
			}
		}

		[Metadata("flt.library.graphics.direct3d11.geometry.indexcount.get", "IndexCount", "Geometry", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
		[Operator(false)]
		[Slicewise(false)]
		public void GetIndexCount(Geometry geometry, out int count)
		{
			if (geometry != null)
			{
				count = geometry.ReadIndexCountDebug(device.GraphicsContext);
			}
			else
			{
				count = 0;
			}
		}
	}
}
