using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// Represents a view into a <see cref="Texture2D"/> that can be read on the GPU.
	/// </summary>
	public class Texture2DReadView :  IDisposable
	{
		/// <summary>
		/// Holds its own COM reference to the texture, so disposing this view releases that
		/// reference as well.
		/// </summary>
		private Texture2D innerTexture;
		private ShaderResourceView view;

		private Size2 textureSize;
		private int arraySize;

		/// <summary>
		/// Gets the width/height dimension of each texture in this view's array.
		/// </summary>
		public Size2 Size { get { return textureSize; } }

		/// <summary>
		/// Gets the number of textures accessible with this view.
		/// </summary>
		public int ArraySize
		{
			get { return arraySize; }
		}

		/// <summary>
		/// Read from the view description rather than the texture, so a mip-slice view reports 1. A
		/// view built with MipLevels = -1 reports that value as stored.
		/// </summary>
		public int MipLevels
		{
			get { return view.Description.Texture2D.MipLevels; }
		}

		#region Construction

		/// <summary>
		/// A view can only be created over a texture that was created with the ShaderResource bind
		/// flag.
		/// </summary>
		private void Validate(Texture2D texture)
		{
			if (texture == null)
				throw new ArgumentNullException("texture");

			if ((texture.Description.BindFlags & BindFlags.ShaderResource) == 0)
				throw new ArgumentException("texture", "does not have shader resource flag");
		}

		private Texture2DReadView() {  }

		private Texture2DReadView(Texture2D texture, ref ShaderResourceViewDescription description)
		{
			Validate(texture);

			// QueryInterface adds a reference, so the caller keeps its own reference and must
			// still dispose it separately.
			innerTexture = texture.QueryInterface<Texture2D>();
			view = new ShaderResourceView(texture.Device, texture, description);

			var desc = texture.Description;

			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;
		}

		/// <summary>
		/// Builds a default view from the texture's own format and dimension, covering all mips and
		/// array slices.
		/// </summary>
		public Texture2DReadView(Texture2D texture)
		{
			Validate(texture);

			innerTexture = texture.QueryInterface<Texture2D>();
			view = new ShaderResourceView(texture.Device, texture);

			var desc = texture.Description;

			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;
		}

		/// <summary>
		/// Creates a new empty <see cref="Texture2DReadView"/> that acts on all mip levels with the given format.
		/// </summary>
		public static Texture2DReadView WithFormat(Texture2D texture, Format viewFormat)
		{
			// MipLevels of -1 means all mips from MostDetailedMip down. The format must be
			// compatible with the texture's format, such as a typed format over a typeless
			// texture.
			var description = new ShaderResourceViewDescription
			{
				Dimension = ShaderResourceViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = -1,
					MostDetailedMip = 0,
				}
			};
			return new Texture2DReadView(texture, ref description);
		}

		/// <summary>
		/// Creates a <see cref="Texture2DReadView"/> object from a native resource view.
		/// </summary>
		/// <param name="texture">The parent texture of the resource view.</param>
		/// <param name="resourceView">The platform specific resource view.</param>
		public static Texture2DReadView FromNative(Texture2D texture, ShaderResourceView resourceView)
		{
			// No validation happens here, and no reference is added. This object takes over the
			// caller's texture and view, and Dispose releases both.
			var obj = new Texture2DReadView();

			var desc = texture.Description;

			obj.innerTexture = texture;
			obj.textureSize.Width = desc.Width;
			obj.textureSize.Height = desc.Height;
			obj.arraySize = desc.ArraySize;
			obj.view = resourceView;

			return obj;
		}

		/// <summary>
		/// Creates a <see cref="Texture2DReadView"/> that only reads a specific mip-level in a texture.
		/// </summary>
		public static Texture2DReadView MipSlice(Texture2D texture, int sliceIndex)
		{
			// sliceIndex picks the mip level, not an array element, and must be less than the
			// texture's mip count. Size still reports the full mip-0 dimensions.
			var description = new ShaderResourceViewDescription
			{
				Dimension = ShaderResourceViewDimension.Texture2D,
				Format = texture.Description.Format,
				Texture2D = new ShaderResourceViewDescription.Texture2DResource
				{
					MipLevels = 1,
					MostDetailedMip = sliceIndex
				}
			};
			return new Texture2DReadView(texture, ref description);
		}

		/// <summary>
		/// Creates a <see cref="Texture2DReadView"/> that only reads a specific index in a texture array.
		/// </summary>
		public static Texture2DReadView ArraySlice(Texture2D texture, int sliceIndex)
		{
			// A multisampled texture needs the MS array dimension, which has no mip fields. Both
			// branches present the single slice as an array of one, so shaders must declare an
			// array type. ArraySize still reports the whole texture.
			if(texture.Description.SampleDescription.Count > 1)
			{
				var desc = new ShaderResourceViewDescription
				{
					Dimension = ShaderResourceViewDimension.Texture2DMultisampledArray,
					Format = texture.Description.Format,
					Texture2DMSArray = new ShaderResourceViewDescription.Texture2DMultisampledArrayResource
					{
						ArraySize = 1,
						FirstArraySlice = sliceIndex
					}
				};
				return new Texture2DReadView(texture, ref desc);
			}
			else
			{
				var desc = new ShaderResourceViewDescription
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
				return new Texture2DReadView(texture, ref desc);
			}
		}

		#endregion

		/// <summary>
		/// Gets the texture this view is attached to.
		/// </summary>
		public Texture2D ParentTexture { get { return innerTexture; } }

		/// <summary>
		/// Gets the platform-specific shader resource view.
		/// </summary>
		public ShaderResourceView View { get { return view; } }

		/// <summary>
		/// Disposes any resources used by this view and its parent texture.
		/// </summary>
		public void Dispose()
		{
			// Releases the reference this object holds on the texture. The texture itself lives on
			// while other references remain. Calling Dispose twice is harmless because each field
			// is set to null.
			if (innerTexture != null)
			{
				innerTexture.Dispose();
				innerTexture = null;
			}
			if (view != null)
			{
				view.Dispose();
				view = null;
			}
		}
	}

	/// <summary>
	/// Encapsulates a <see cref="UnorderedAccessView"/> object that allows a GPU shader to modify a texture.
	/// </summary>
	public class Texture2DUnorderedView :  IDisposable
	{
		private Texture2D parentTexture;
		private UnorderedAccessView view;

		private Size2 textureSize;
		private int arraySize;

		/// <summary>
		/// Gets the width and height of the texture.
		/// </summary>
		public Size2 Size { get { return textureSize; } }

		/// <summary>
		/// Gets the number of textures accessible with this view.
		/// </summary>
		public int ArraySize
		{
			get { return arraySize; }
		}

		#region Construction

		/// <summary>
		/// Unordered access requires the UnorderedAccess bind flag on the texture.
		/// </summary>
		private void Validate(Texture2D texture)
		{
			if (texture == null)
				throw new ArgumentNullException("texture");

			if ((texture.Description.BindFlags & BindFlags.UnorderedAccess) == 0)
				throw new ArgumentException("texture", "does not have shader resource flag");
		}

		private Texture2DUnorderedView() {  }

		/// <summary>
		/// Takes an extra COM reference to the texture, just like the read view does.
		/// </summary>
		private Texture2DUnorderedView(Texture2D texture, ref UnorderedAccessViewDescription description)
		{
			Validate(texture);

			parentTexture = texture.QueryInterface<Texture2D>();
			view = new UnorderedAccessView(texture.Device, texture, description);

			var desc = texture.Description;

			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;
		}

		/// <summary>
		/// The default UAV covers mip 0 only, and all slices for an array texture.
		/// </summary>
		public Texture2DUnorderedView(Texture2D texture)
		{
			Validate(texture);

			parentTexture = texture.QueryInterface<Texture2D>();
			view = new UnorderedAccessView(texture.Device, texture);

			var desc = texture.Description;

			textureSize.Width = desc.Width;
			textureSize.Height = desc.Height;
			arraySize = desc.ArraySize;
		}
		/// <summary>
		/// Creates a new empty <see cref="Texture2DUnorderedView"/> on the first mip level with the given format.
		/// </summary>
		public static Texture2DUnorderedView WithFormat(Texture2D texture, Format viewFormat)
		{
			// A UAV can address only one mip, so this view always writes mip 0.
			var description = new UnorderedAccessViewDescription
			{
				Dimension = UnorderedAccessViewDimension.Texture2D,
				Format = viewFormat,
				Texture2D = new UnorderedAccessViewDescription.Texture2DResource
				{
					MipSlice = 0,
				}
			};
			return new Texture2DUnorderedView(texture, ref description);
		}
		#endregion

		/// <summary>
		/// Gets the texture this view is attached to.
		/// </summary>
		public Texture2D ParentTexture { get { return parentTexture; } }

		/// <summary>
		/// Gets the platform-specific unordered access view.
		/// </summary>
		public UnorderedAccessView View { get { return view; } }

		/// <summary>
		/// Disposes any resources used by this view and its parent texture.
		/// </summary>
		public void Dispose()
		{
			// Releases this object's texture reference, and the view after it. Repeated calls do
			// nothing.
			if (parentTexture != null)
			{
				parentTexture.Dispose();
				parentTexture = null;
			}
			if (view != null)
			{
				view.Dispose();
				view = null;
			}
		}
	}
}
