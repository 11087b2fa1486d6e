/*
 * Wraps an unordered access view over a 2D texture. Each constructor checks the UnorderedAccess
 * bind flag, takes its own reference to the texture through QueryInterface and creates the view.
 * It then caches width, height and array size and registers the view with the tracker. Dispose
 * undoes the registration and releases the view and that reference. WithFormat creates a view
 * whose format differs from the texture's.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class Texture2dUnorderedView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture2D parentTexture;
        private UnorderedAccessView view;
        private Size2 textureSize;
        private int arraySize;
        public Size2 Size => textureSize;
        public int ArraySize => arraySize;
        /// <summary>
        /// Runs first in both constructors, so a null texture, or one without the UnorderedAccess
        /// bind flag, fails before any view or reference is created.
        /// </summary>
        private void Validate(Texture2D texture)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));

            if (!texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
                throw new ArgumentException(nameof(texture), "does not have shader resource flag");
        }
        private Texture2dUnorderedView()
        { }
        private Texture2dUnorderedView(
            Texture2D texture,
            ResourceTracker resourceTracker,
            ref UnorderedAccessViewDescription description
        )
        {
            Validate(texture);
            // QueryInterface returns a separate COM reference, so Dispose releases parentTexture
            // independently of the caller's Texture2D object.
            parentTexture = texture.QueryInterface<Texture2D>();
            // The description comes from WithFormat, so the view may read the texture's data in
            // another compatible format.
            view = new UnorderedAccessView(texture.Device, texture, description);

            var description2 = texture.Description;
            textureSize.Width = description2.Width;
            textureSize.Height = description2.Height;
            arraySize = description2.ArraySize;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public Texture2dUnorderedView(
            Texture2D texture,
            ResourceTracker resourceTracker
        )
        {
            Validate(texture);
            parentTexture = texture.QueryInterface<Texture2D>();
            // With no description, Direct3D builds the view over mip level 0 in the texture's own
            // format.
            view = new UnorderedAccessView(texture.Device, texture);

            var description2 = texture.Description;
            textureSize.Width = description2.Width;
            textureSize.Height = description2.Height;
            arraySize = description2.ArraySize;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public static Texture2dUnorderedView WithFormat(
            Texture2D texture,
            ResourceTracker resourceTracker,
            Format viewFormat
        )
        {
            // Only the format changes: the view targets a single non-array Texture2D at mip 0.
            var description = new UnorderedAccessViewDescription
            {
                Dimension = UnorderedAccessViewDimension.Texture2D,
                Format = viewFormat,
                Texture2D = new UnorderedAccessViewDescription.Texture2DResource
                {
                    MipSlice = 0 // standard
                }
            };

            return new Texture2dUnorderedView(
                texture, resourceTracker,
                ref description
            );
        }

        public Texture2D ParentTexture
        {
            get { return parentTexture; }
        }

        public UnorderedAccessView View
        {
            get { return view; }
        }

        public void Dispose()
        {
            // The view is unregistered while it still exists; then the view and this wrapper's
            // texture reference are released.
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
