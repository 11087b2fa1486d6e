/*
 * Wraps a render target view over a 2D texture plus a reference to that texture, records the size
 * of the mip level being rendered to, and registers the view with a resource tracker. Views cover
 * the whole texture, a reinterpreted format, one mip or one array slice. Dispose unregisters the
 * view and releases both references.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	public class Texture2dRenderView : IDisposable
	{
		private ResourceTracker resourceTracker;
		Texture2D parentTexture;
		RenderTargetView view;
		SharpDX.Size2 textureSize;

		public SharpDX.Size2 Size => textureSize;

		private void Validate(Texture2D texture)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}

			// Render target views need the RenderTarget bind flag on the texture.
			if (!texture.Description.BindFlags.HasFlag(BindFlags.RenderTarget))
			{
				throw new ArgumentException("texture", "Buffer does not have render target flag");
			}
		}
		private Texture2dRenderView(Texture2D texture, ResourceTracker resourceTracker, ref RenderTargetViewDescription description)
		{
			Validate(texture);

			view = new RenderTargetView(texture.Device, texture, description);
			parentTexture = texture.QueryInterface<Texture2D>();

			Texture2DDescription desc = texture.Description;

			// Multisampled views have no mip slice, so 0 is used; otherwise the mip slice is read
			// back from the view's description.
			RenderTargetViewDimension viewDimension = view.Description.Dimension;
			int mipSlice = (viewDimension == RenderTargetViewDimension.Texture2DMultisampled || viewDimension == RenderTargetViewDimension.Texture2DMultisampledArray)
				? 0
				: view.Description.Texture2D.MipSlice;
			int width = desc.Width;
			int height = desc.Height;
			// Each mip halves width and height by integer division, and the results are clamped to
			// at least 1. For example, a 1024x256 texture at mip 3 gives 128x32, and a 1000x4
			// texture at mip 3 gives 125x0, clamped to 125x1.
			for(int i =0; i< mipSlice;i++)
			{
				width = width / 2;
				height = height / 2;
			}
			width = width > 0 ? width : 1;
			height = height > 0 ? height : 1;

			textureSize.Width = width;
			textureSize.Height = height;

			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(view);
		}

		public Texture2dRenderView(Texture2D texture, ResourceTracker resourceTracker)
		{			
			Validate(texture);

			view = new RenderTargetView(texture.Device, texture);

			Texture2DDescription desc = texture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			// QueryInterface gives the view its own texture reference, which Dispose releases.
			parentTexture = texture.QueryInterface<Texture2D>();

			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(view);
		}

		public static Texture2dRenderView WithFormat(Texture2D texture, ResourceTracker resourceTracker, Format viewFormat)
		{
			// Uses a non-multisampled Texture2D dimension at mip 0, whatever the texture's sample
			// count.
			RenderTargetViewDescription desc = new RenderTargetViewDescription
			{
				Dimension = RenderTargetViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new RenderTargetViewDescription.Texture2DResource
				{
					MipSlice = 0
				}
			};

			return new Texture2dRenderView(texture, resourceTracker, ref desc);
		}
		/// <summary>
		/// The recorded Size is that mip's size; for example, sliceIndex 1 on a 512x512 texture
		/// gives 256x256.
		/// </summary>
		public static Texture2dRenderView MipSlice(Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			RenderTargetViewDescription desc = new RenderTargetViewDescription
			{
				Dimension = RenderTargetViewDimension.Texture2D,
				Format = texture.Description.Format,
				Texture2D = new RenderTargetViewDescription.Texture2DResource
				{
					MipSlice = sliceIndex
				}
			};

			return new Texture2dRenderView(texture, resourceTracker, ref desc);
		}
		
		/// <summary>
		/// Targets the single array element sliceIndex; the non-multisampled form renders to mip 0
		/// of that element.
		/// </summary>
		public static Texture2dRenderView ArraySlice(Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			if (texture.Description.SampleDescription.Count > 1)
			{
				RenderTargetViewDescription desc = new RenderTargetViewDescription
				{
					Dimension = RenderTargetViewDimension.Texture2DMultisampledArray,
					Format = texture.Description.Format,
					Texture2DMSArray = new RenderTargetViewDescription.Texture2DMultisampledArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex
					}
				};

				return new Texture2dRenderView(texture, resourceTracker, ref desc);
			}
			else
			{
				RenderTargetViewDescription desc = new RenderTargetViewDescription
				{
					Dimension = RenderTargetViewDimension.Texture2DArray,
					Format = texture.Description.Format,
					Texture2DArray = new RenderTargetViewDescription.Texture2DArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
						MipSlice = 0
					}
				};

				return new Texture2dRenderView(texture, resourceTracker, ref desc);
			}
		}
		public RenderTargetView View => view;
		public Texture2D ParentTexture => parentTexture;
		public static implicit operator RenderTargetView(Texture2dRenderView renderView)
		{
			return renderView.view;
		}

		public void Dispose()
		{	
			resourceTracker.UnRegisterView(view);

			Utilities.SafeDispose(ref view);
			Utilities.SafeDispose(ref parentTexture);
		}
	}
}
