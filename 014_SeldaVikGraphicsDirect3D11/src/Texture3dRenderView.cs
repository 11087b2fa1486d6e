/*
 * Wraps a render target view over a 3D texture so a volume can be drawn into. Both constructors
 * check the RenderTarget bind flag, create the view, take their own texture reference through
 * QueryInterface, record the full-size extents and register the view. MipSlice builds a
 * description for one mip level. Dispose unregisters and releases the view and the texture
 * reference.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class Texture3dRenderView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private RenderTargetView view;
        /// <summary>
        /// Holds the level-0 width, height and depth, even when the view targets a smaller mip.
        /// </summary>
        private Int3 textureSize;
        public Int3 Size => textureSize;
        /// <summary>
        /// Throws before anything is created when the texture is null or lacks RenderTarget, as
        /// textures from WriteableTexture3d and ImmutableTexture3d do.
        /// </summary>
        private void Validate(Texture3D texture)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));

            if (!texture.Description.BindFlags.HasFlag(BindFlags.RenderTarget))
                throw new ArgumentException(nameof(texture), "does not have render target flag");
        }
        private Texture3dRenderView(
            Texture3D texture,
            ResourceTracker resourceTracker,
            ref RenderTargetViewDescription description
        )
        {
            Validate(texture);
            view = new RenderTargetView(texture.Device, texture, description);
            parentTexture = texture.QueryInterface<Texture3D>();

            var description2 = texture.Description;
            textureSize.X = description2.Width;
            textureSize.Y = description2.Height;
            textureSize.Z = description2.Depth;

            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public Texture3dRenderView(
            Texture3D texture,
            ResourceTracker resourceTracker
        )
        {
            Validate(texture);
            // With no description, the view covers mip 0 and every depth slice in the texture's
            // own format.
            view = new RenderTargetView(texture.Device, texture);

            var description2 = texture.Description;
            textureSize.X = description2.Width;
            textureSize.Y = description2.Height;
            textureSize.Z = description2.Depth;

            parentTexture = texture.QueryInterface<Texture3D>();
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public RenderTargetView View => view;
        public Texture3D ParentTexture => parentTexture;
        /// <summary>
        /// sliceIndex selects a mip level; all depth slices are bound. DepthSliceCount uses the
        /// depth of the selected mip.
        /// </summary>
        public static Texture3dRenderView MipSlice(
            Texture3D texture,
            ResourceTracker resourceTracker,
            int sliceIndex
        )
        {
            var renderViewDescription = new RenderTargetViewDescription
            {
                Dimension = RenderTargetViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new RenderTargetViewDescription.Texture3DResource
                {
                    FirstDepthSlice = 0,
                    DepthSliceCount = Math.Max(1, texture.Description.Depth >> sliceIndex),
                    MipSlice = sliceIndex
                }
            };
            return new Texture3dRenderView(
                texture,
                resourceTracker,
                ref renderViewDescription
            );
        }
        /// <summary>
        /// Lets the wrapper be passed straight to APIs that take a RenderTargetView; the wrapper
        /// still owns the view.
        /// </summary>
        public static implicit operator RenderTargetView(Texture3dRenderView renderView) => renderView.view;
        public void Dispose()
        {
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
