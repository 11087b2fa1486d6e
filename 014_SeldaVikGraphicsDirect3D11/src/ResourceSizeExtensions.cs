/*
 * Estimates a Direct3D 11 resource's memory from its description: buffers report their byte size,
 * textures multiply texel counts by the format's byte size, and any other resource type yields 0.
 */
using System;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11 {

	using SharpDX.Direct3D11;
	using SharpDX.DXGI;

	public static class ResourceSizeExtensions {

		public static int EstimateResourceSize(this SharpDX.Direct3D11.Resource resource) {
			switch (resource) {
				case Buffer buffer:
					return buffer.Description.SizeInBytes;
				case Texture1D tex1d:
					var t1desc = tex1d.Description;
					// Only the top level is counted here; mip levels are not summed for 1D
					// textures.
					return t1desc.Width * t1desc.ArraySize * t1desc.Format.SizeOfInBytes();
				case Texture2D tex2d:
					var t2desc = tex2d.Description;
					Size2 sz = new Size2(t2desc.Width, t2desc.Height);
					int szBytes = 0;
					// Each mip halves width and height, clamped at 1, and every sample is counted;
					// for example, 4x4 with 3 mips, a 4-byte format, one slice and one sample
					// gives 64+16+4 = 84 bytes.
					for (int i = 0; i < t2desc.MipLevels; i++) {
						szBytes += sz.Width * sz.Height * t2desc.ArraySize * t2desc.Format.SizeOfInBytes() * t2desc.SampleDescription.Count;
						sz.Width /= 2;
						sz.Height /= 2;
						sz.Width = Math.Max(sz.Width, 1);
						sz.Height = Math.Max(sz.Height, 1);
					}
					return szBytes;
				case Texture3D tex3d:
					var t3desc = tex3d.Description;
					Int3 sz2 = new Int3(t3desc.Width, t3desc.Height, t3desc.Depth);
					int szBytes2 = 0;
					// Uses the same halving over three axes, with no array or sample factor.
					for (int i = 0; i < t3desc.MipLevels; i++) {
						szBytes2 += sz2.X * sz2.Y * sz2.Z * t3desc.Format.SizeOfInBytes();
						sz2.X /= 2;
						sz2.Y /= 2;
						sz2.Z /= 2;
						sz2.X = Math.Max(sz2.X, 1);
						sz2.Y = Math.Max(sz2.Y, 1);
						sz2.Z = Math.Max(sz2.Z, 1);
					}
					return szBytes2;
			}
			return 0;
		}
	}
}
