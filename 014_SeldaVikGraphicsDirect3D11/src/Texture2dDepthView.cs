/*
 * Creates depth-stencil views over 2D textures: either a full writable or read-only view, or a
 * view of one array slice of a cube depth texture. Multisampled dimensions are chosen when the
 * texture has more than one sample. Each view's format comes from GetDepthViewFormat on the
 * texture format, and Size records the texture's full width and height.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
	public class Texture2dDepthView : IDisposable
	{
		private DepthStencilView view;
		private SharpDX.Size2 textureSize;
		public SharpDX.Size2 Size => textureSize;

		private void Validate(Texture2D texture)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}

			// A depth-stencil view can only be created on a texture bound with the DepthStencil
			// flag.
			if (!texture.Description.BindFlags.HasFlag(BindFlags.DepthStencil))
			{
				throw new ArgumentException("texture", "Buffer does not have depth stencil flag");
			}
		}
		/// <summary>
		/// Slice calls this with a ready-made description; Size still holds the full texture size.
		/// </summary>
		private Texture2dDepthView(Texture2D texture, DepthStencilViewDescription viewDesc)
		{
			Validate(texture);

			view = new DepthStencilView(texture.Device, texture, viewDesc);

			Texture2DDescription desc = texture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
		}
		private Texture2dDepthView(Texture2D texture, bool readOnly)
		{
			Validate(texture);

			DepthStencilViewDescription viewDesc = new SharpDX.Direct3D11.DepthStencilViewDescription
			{
				Dimension = texture.Description.SampleDescription.Count > 1 ? DepthStencilViewDimension.Texture2DMultisampled : DepthStencilViewDimension.Texture2D,
				Flags = readOnly ? DepthStencilViewFlags.ReadOnlyDepth | DepthStencilViewFlags.ReadOnlyStencil : DepthStencilViewFlags.None,
				Format = (SharpDX.DXGI.Format)texture.Description.Format.GetDepthViewFormat(),
				Texture2D = new DepthStencilViewDescription.Texture2DResource()
				{
					MipSlice = 0
				}
			};

			view = new DepthStencilView(texture.Device, texture, viewDesc);

			Texture2DDescription desc = texture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
		}

		public static Texture2dDepthView Default(Texture2D depthStencil)
		{
			return new Texture2dDepthView(depthStencil, false);
		}
		/// <summary>
		/// DepthStencil2d is converted implicitly to its Texture2D for the constructor.
		/// </summary>
		public static Texture2dDepthView Default(DepthStencil2d depthStencil)
		{
			return new Texture2dDepthView(depthStencil, false);
		}
		public static Texture2dDepthView Readonly(DepthStencil2d depthStencil)
		{
			return new Texture2dDepthView(depthStencil, true);
		}
		/// <summary>
		/// Views the single array slice sliceIndex of the cube's texture, such as one face. The
		/// multisampled branch has no mip field, while the other branch views mip 0.
		/// </summary>
		public static Texture2dDepthView Slice(DepthStencilCube cubeDepth, int sliceIndex)
		{
			Texture2D texture = cubeDepth;

			if (texture.Description.SampleDescription.Count > 1)
			{
				DepthStencilViewDescription desc = new DepthStencilViewDescription()
				{
					Dimension = DepthStencilViewDimension.Texture2DMultisampledArray,
					Flags = DepthStencilViewFlags.None,
					Format = (SharpDX.DXGI.Format)texture.Description.Format.GetDepthViewFormat(),
					Texture2DMSArray = new DepthStencilViewDescription.Texture2DMultisampledArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex
					}
				};
				return new Texture2dDepthView(cubeDepth, desc);
			}
			else
			{
				DepthStencilViewDescription desc = new DepthStencilViewDescription()
				{
					Dimension = DepthStencilViewDimension.Texture2DArray,
					Flags = DepthStencilViewFlags.None,
					Format = (SharpDX.DXGI.Format)texture.Description.Format.GetDepthViewFormat(),
					Texture2DArray = new DepthStencilViewDescription.Texture2DArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
						MipSlice = 0
					}
				};
				return new Texture2dDepthView(cubeDepth, desc);
			}
		}

		public DepthStencilView View => view;

		public static implicit operator DepthStencilView(Texture2dDepthView depthView)
		{
			return depthView.view;
		}


		public void Dispose()
		{
			if (view != null)
			{
				view.Dispose();
				view = null;
			}
		}
	}
}
