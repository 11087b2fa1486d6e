/*
 * Wraps one MatcapMaterial, created in the constructor, and exposes it as a pixel material through
 * the Self operator. Each call to Self writes the texture, sampler, color and flip flags into that
 * same instance and returns it. Dispose releases it.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class MatcapPixelMaterial : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		MatcapMaterial material;
		public MatcapPixelMaterial(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;

			// Only this one material is ever created, and every Self call returns it.
			material = new MatcapMaterial(graphicsDevice);

		}

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.pixelmaterials.matcap", "Matcap",
			"Direct3D11"
			, SubCategory = "PixelMaterials", Author = "node_author",
			Help = "")]
		public IDirect3D11PixelMaterial Self(Texture2dReadView readView, SamplerState samplerState, [Default(1f)] Color4 color, bool flipY, bool flipNormal)
		{
			// The properties are overwritten on each call, so all holders of the returned material
			// see the latest inputs.
			material.InputTexture = readView;
			material.InputSampler = samplerState;
			material.Color = color;
			material.FlipY = flipY;
			material.FlipNormal = flipNormal;

			return material;
		}

		public void Dispose()
		{
			SeldaVik.Core.Utilities.SafeDispose(ref material);
		}
	}
}
