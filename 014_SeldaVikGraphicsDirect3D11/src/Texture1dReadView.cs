/*
 * Wraps a Direct3D 11 shader resource view over a 1D texture together with the texture it reads.
 * The view is registered with a ResourceTracker on creation and unregistered on Dispose. Views can
 * cover the whole texture, a single mip level or a single array slice, or can wrap a view made
 * elsewhere through FromNative. Every path ends by storing the texture and view and registering
 * the view, and Dispose releases the view and the stored texture reference.
 */
using SeldaVik.Core;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Diagnostics.Contracts;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// In the validating constructors, the stored parent texture is a new reference obtained by
    /// QueryInterface, which Dispose releases along with the view.
    /// </summary>
    public class Texture1dReadView : IDisposable
    {
        /// <summary>
        /// Set once by every constructor; the same tracker sees both RegisterView and the later
        /// UnRegisterView.
        /// </summary>
        private readonly ResourceTracker resourceTracker;
        private Texture1D parentTexture;
        private ShaderResourceView view;

        /// <summary>
        /// Returns the width of the parent texture
        /// </summary>
        public int Width { get { return parentTexture.Description.Width; } }

        /// <summary>
        /// Returns the format of the view
        /// </summary>
        public Format Format { get { return view.Description.Format; } }

        /// <summary>
        /// Leaves parentTexture and view null; FromNative fills both right after calling it.
        /// </summary>
        private Texture1dReadView(ResourceTracker resourceTracker)
        {
            this.resourceTracker = resourceTracker;
        }

        public static Texture1dReadView FromNative(Texture1D texture, ResourceTracker resourceTracker, 
            ShaderResourceView resourceView)
        {
            var desc = texture.Description;

            var newView = new Texture1dReadView(resourceTracker);
            // Stores the caller's texture as given, with no QueryInterface and no bind-flag check,
            // unlike the public and private constructors.
            newView.parentTexture = texture;
            newView.view = resourceView;
            newView.resourceTracker.RegisterView(newView.view);

            return newView;
        }

        /// <summary>
        /// Does basic validation of shader resource binding flag
        /// </summary>
        private void Validate(Texture1D texture)
        {
            if (texture == null) { 
                throw new ArgumentNullException("texture"); 
            }
            // Direct3D 11 refuses a shader resource view on a resource created without the
            // ShaderResource bind flag, so this check reports the problem before the view is
            // created. Other flags may also be set, hence the mask test.
            if ((texture.Description.BindFlags & BindFlags.ShaderResource) != BindFlags.ShaderResource) {
                throw new ArgumentException("texture", "Buffer does not have shader resource flag");
            }
        }

        private Texture1dReadView(Texture1D texture, ResourceTracker resourceTracker, 
            ref ShaderResourceViewDescription description)
        {
            Validate(texture);

            this.resourceTracker = resourceTracker;

            // QueryInterface returns a separate reference to the same texture, so this object can
            // release its own reference in Dispose independently of the caller's.
            this.parentTexture = texture.QueryInterface<Texture1D>();
            // The explicit description limits the view to the mip level or slice chosen by
            // MipSlice or ArraySlice.
            this.view = new ShaderResourceView(texture.Device, texture, description);
            this.resourceTracker.RegisterView(this.view);
        }

        public Texture1dReadView(Texture1D texture, ResourceTracker resourceTracker)
        {
            Validate(texture);

            this.resourceTracker = resourceTracker;

            this.parentTexture = texture.QueryInterface<Texture1D>();
            // Without a description, Direct3D 11 builds a view of the whole resource.
            this.view = new ShaderResourceView(texture.Device, texture);
            this.resourceTracker.RegisterView(this.view);
        }

        public static Texture1dReadView MipSlice(Texture1D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            // MostDetailedMip picks the level and MipLevels 1 stops there. For example, sliceIndex
            // 2 on a 512-wide texture views only the 128-wide level, since each level halves the
            // width.
            var description = new ShaderResourceViewDescription() {
                Dimension = ShaderResourceViewDimension.Texture1D,
                Format = texture.Description.Format,
                Texture1D = new ShaderResourceViewDescription.Texture1DResource()
                {
                    MipLevels = 1,
                    MostDetailedMip = sliceIndex
                }
            };

            return new Texture1dReadView(texture, resourceTracker, ref description);
        }

        public static Texture1dReadView ArraySlice(Texture1D texture, ResourceTracker resourceTracker, int sliceIndex)
        {
            var desc = texture.Description;

            // Views exactly one slice with all of its mip levels. For example, sliceIndex 2 on a
            // three-slice texture selects the last slice.
            var description = new ShaderResourceViewDescription()
            {
                Dimension = ShaderResourceViewDimension.Texture1DArray,
                Format = texture.Description.Format,
                Texture1DArray = new ShaderResourceViewDescription.Texture1DArrayResource()
                {
                    ArraySize = 1,
                    FirstArraySlice = sliceIndex,
                    MipLevels = texture.Description.MipLevels,
                    MostDetailedMip = 0
                }
            };

            return new Texture1dReadView(texture, resourceTracker, ref description);
        }

        /// <summary>
        /// Returns the actual view object
        /// </summary>
        public ShaderResourceView View { get { return view; } }

        /// <summary>
        /// Returns the texture object of this view
        /// </summary>
        public Texture1D ParentTexture { get { return parentTexture; } }

        public void Dispose()
        {
            // The view is unregistered before it is released, matching the registration in the
            // constructors; the parent texture was never registered here and is only released.
            resourceTracker.UnRegisterView(view);
            SeldaVik.Core.Utilities.SafeDispose(ref view);
            SeldaVik.Core.Utilities.SafeDispose(ref parentTexture);
        }
    }
}
