/*
 * Wraps an unordered access view over a 3D texture for compute-shader writes. The constructors
 * check the UnorderedAccess bind flag, take their own texture reference via QueryInterface, create
 * the view, record the level-0 extents and register the view. MipSlice narrows the view to one mip
 * level. Dispose unregisters, then releases the view and the texture reference.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class Texture3dUnorderedView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private UnorderedAccessView view;
        /// <summary>
        /// Always the level-0 size, also for MipSlice views.
        /// </summary>
        private Int3 textureSize;
        public Int3 Size => textureSize;
        /// <summary>
        /// Throws before any reference or view exists, so RenderTarget3d targets made without
        /// allowUavAccess, and ImmutableTexture3d textures, are rejected here.
        /// </summary>
        private void Validate(Texture3D texture)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));

            if (!texture.Description.BindFlags.HasFlag(BindFlags.UnorderedAccess))
                throw new ArgumentException(nameof(texture), "does not have shader resource flag");
        }
        private Texture3dUnorderedView(
            Texture3D texture,
            ResourceTracker resourceTracker,
            ref UnorderedAccessViewDescription description
        )
        {
            Validate(texture);
            parentTexture = texture.QueryInterface<Texture3D>();
            view = new UnorderedAccessView(texture.Device, texture, description);

            var description2 = texture.Description;
            textureSize.X = description2.Width;
            textureSize.Y = description2.Height;
            textureSize.Z = description2.Depth;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public Texture3dUnorderedView(
            Texture3D texture,
            ResourceTracker resourceTracker
        )
        {
            Validate(texture);
            parentTexture = texture.QueryInterface<Texture3D>();
            // With no description, Direct3D covers mip 0 and all of its depth slices in the
            // texture's own format.
            view = new UnorderedAccessView(texture.Device, texture);

            var description2 = texture.Description;
            textureSize.X = description2.Width;
            textureSize.Y = description2.Height;
            textureSize.Z = description2.Depth;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }

        public Texture3D ParentTexture
        {
            get { return parentTexture; }
        }

        public UnorderedAccessView View
        {
            get { return view; }
        }

        /// <summary>
        /// sliceIndex selects a mip level; WSize uses the depth of that level.
        /// </summary>
        public static Texture3dUnorderedView MipSlice(
            Texture3D texture,
            ResourceTracker resourceTracker,
            int sliceIndex
        )
        {
            var renderViewDescription = new UnorderedAccessViewDescription
            {
                Dimension = UnorderedAccessViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new UnorderedAccessViewDescription.Texture3DResource
                {
                    FirstWSlice = 0,
                    WSize = Math.Max(1, texture.Description.Depth >> sliceIndex),
                    MipSlice = sliceIndex
                }
            };
            // Rendertarget3dExtensionMethods.GetIndividualMipWriteViews calls this once per mip
            // level.
            return new Texture3dUnorderedView(
                texture,
                resourceTracker,
                ref renderViewDescription
            );
        }

        public void Dispose()
        {
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
