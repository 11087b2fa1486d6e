/*
 * Wraps a shader resource view over a 2D texture together with a reference to that texture,
 * records the texture's size and array size, and registers the view with a resource tracker. Views
 * come from a texture with the default or a supplied description, or from an existing view.
 * Factories also build views with a reinterpreted format, one mip or one array slice. Dispose
 * unregisters the view, then releases both the view and the texture reference.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
	public class Texture2dReadView : IDisposable
	{
		private ResourceTracker resourceTracker;
		private ShaderResourceView view;
		private Texture2D parentTexture;
		private SharpDX.Size2 textureSize;
		private int arraySize;

		public SharpDX.Size2 Size => textureSize;
		public int ArraySize => arraySize;
		public int MipLevels => view.Description.Texture2D.MipLevels;
		public Format Format => view.Description.Format;

		private void Validate(Texture2D texture)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}

			// A shader resource view requires the ShaderResource bind flag.
			if (!texture.Description.BindFlags.HasFlag(BindFlags.ShaderResource))
			{
				throw new ArgumentException("texture", "does not have shader resource flag");
			}
		}

		/// <summary>
		/// Only FromNative uses this, filling the fields directly.
		/// </summary>
		private Texture2dReadView()
		{ }
		public Texture2dReadView(Texture2D texture, ResourceTracker resourceTracker, ref ShaderResourceViewDescription description)
		{
			Validate(texture);

			// QueryInterface yields a separate texture reference, which Dispose releases as
			// parentTexture; the caller keeps its own.
			parentTexture = texture.QueryInterface<Texture2D>();

			view = new ShaderResourceView(texture.Device, texture, description);
			Texture2DDescription desc = texture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;

			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(view);
		}

		public Texture2dReadView(Texture2D texture, ResourceTracker resourceTracker)
		{
			Validate(texture);

			parentTexture = texture.QueryInterface<Texture2D>();

			// Without a description, the view covers the whole texture in its own format.
			view = new ShaderResourceView(texture.Device, texture);
			Texture2DDescription desc = texture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;

			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(view);
		}

		public Texture2dReadView(ShaderResourceView textureView, ResourceTracker resourceTracker)
		{
			// Size and array size are read from the resource behind the given view.
			parentTexture = textureView.ResourceAs<Texture2D>();
			view = textureView;
			Texture2DDescription desc = parentTexture.Description;
			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;

			this.resourceTracker = resourceTracker;
			this.resourceTracker.RegisterView(view);
		}

		public static Texture2dReadView WithFormat(Texture2D texture, ResourceTracker resourceTracker, Format viewFormat)
		{			
			ShaderResourceViewDescription desc = new ShaderResourceViewDescription
			{
				Dimension = texture.Description.SampleDescription.Count > 1 ? ShaderResourceViewDimension.Texture2DMultisampled : ShaderResourceViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = -1,
					MostDetailedMip = 0
				}
			};

			return new Texture2dReadView(texture, resourceTracker, ref desc);
		}
		/// <summary>
		/// Takes the texture and view as given, without validation, and only registers the view.
		/// </summary>
		public static Texture2dReadView FromNative(Texture2D texture, ResourceTracker resourceTracker, ShaderResourceView resourceView)
		{
			Texture2dReadView instance = new Texture2dReadView();

			Texture2DDescription desc = texture.Description;

			instance.parentTexture = texture;
			instance.textureSize.Width = desc.Width;
			instance.textureSize.Height = desc.Height;
			instance.arraySize = desc.ArraySize;
			instance.view = resourceView;
			instance.resourceTracker = resourceTracker;

			instance.resourceTracker.RegisterView(instance.view);

			return instance;
		}

		/// <summary>
		/// Exposes only mip sliceIndex. For example, sliceIndex 2 on a 1024x1024 texture gives a
		/// 256x256 view, while Size still reports 1024x1024.
		/// </summary>
		public static Texture2dReadView MipSlice(Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			ShaderResourceViewDescription desc = new ShaderResourceViewDescription
			{
				Dimension = ShaderResourceViewDimension.Texture2D,
				Format = texture.Description.Format,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = 1,
					MostDetailedMip = sliceIndex
				}
			};

			return new Texture2dReadView(texture, resourceTracker, ref desc);
		}

		/// <summary>
		/// Exposes the single array element sliceIndex with all of its mips; multisampled textures
		/// use the array form, which has no mips.
		/// </summary>
		public static Texture2dReadView ArraySlice(Texture2D texture, ResourceTracker resourceTracker, int sliceIndex)
		{
			if (texture.Description.SampleDescription.Count > 1)
			{
				ShaderResourceViewDescription desc = new ShaderResourceViewDescription
				{
					Dimension = ShaderResourceViewDimension.Texture2DMultisampledArray,
					Format = texture.Description.Format,
					Texture2DMSArray = new ShaderResourceViewDescription.Texture2DMultisampledArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex
					}
				};

				return new Texture2dReadView(texture, resourceTracker, ref desc);
			}
			else
			{
				ShaderResourceViewDescription desc = new ShaderResourceViewDescription
				{
					Dimension = ShaderResourceViewDimension.Texture2DArray,
					Format = texture.Description.Format,
					Texture2DArray = new ShaderResourceViewDescription.Texture2DArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex,
						MipLevels = texture.Description.MipLevels,
						MostDetailedMip = 0
					}
				};

				return new Texture2dReadView(texture, resourceTracker, ref desc);
			}
		}

		public Texture2D ParentTexture => parentTexture;
		public ShaderResourceView View => view;

		public void Dispose()
		{		
			resourceTracker.UnRegisterView(view);

			Utilities.SafeDispose(ref view);
			Utilities.SafeDispose(ref parentTexture);
		}
	}
}
