/*
 * Wraps a shader resource view over a 3D texture so shaders can sample it. The constructors check
 * the ShaderResource bind flag, take their own texture reference via QueryInterface, create the
 * view and register it with the tracker. MipSlice narrows the view to one level, and FromNative
 * adopts an existing texture and view. Dispose unregisters the view and releases both the view and
 * the stored texture.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11
{
    public class Texture3dReadView : IDisposable
    {
        private ResourceTracker resourceTracker;
        private Texture3D parentTexture;
        private ShaderResourceView view;
        /// <summary>
        /// Recomputed from the parent texture's description on each read, so it reports the
        /// full-resolution size even for a MipSlice view.
        /// </summary>
        public Int3 Size
        {
            get
            {
                var d = parentTexture.Description;
                return new Int3(d.Width, d.Height, d.Depth);
            }
        }
        public Format Format => view.Description.Format;
        /// <summary>
        /// For a MipSlice view this is 1.
        /// </summary>
        public int MipLevels => view.Description.Texture3D.MipLevels;
        /// <summary>
        /// Skips validation and QueryInterface: the given texture and view are stored as they are,
        /// so Dispose releases those very objects and the caller hands over ownership of both.
        /// </summary>
        public static Texture3dReadView FromNative(
            Texture3D texture,
            ResourceTracker resourceTracker,
            ShaderResourceView resourceView
        )
        {
            var wrap = new Texture3dReadView();
            var description = texture.Description;

            wrap.parentTexture = texture;
            wrap.view = resourceView;
            wrap.resourceTracker = resourceTracker;

            wrap.resourceTracker.RegisterView(wrap.view);

            return wrap;
        }
        private void Validate(Texture3D texture)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));

            if (!texture.Description.BindFlags.HasFlag(BindFlags.ShaderResource))
                throw new ArgumentException(
                    nameof(texture),
                    "Buffer does not have shader resource flag"
                );
        }
        private Texture3dReadView()
        { }
        private Texture3dReadView(
            Texture3D texture,
            ResourceTracker resourceTracker,
            ref ShaderResourceViewDescription description
        )
        {
            // Validation comes before QueryInterface and view creation, so a rejected texture
            // leaves nothing referenced or registered.
            Validate(texture);
            parentTexture = texture.QueryInterface<Texture3D>();
            view = new ShaderResourceView(
                texture.Device,
                texture,
                description
            );
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public Texture3dReadView(
            Texture3D texture,
            ResourceTracker resourceTracker
        )
        {
            Validate(texture);
            parentTexture = texture.QueryInterface<Texture3D>();
            view = new ShaderResourceView(
                texture.Device,
                texture
            );
            this.resourceTracker = resourceTracker;
            this.resourceTracker.RegisterView(view);
        }
        public static Texture3dReadView MipSlice(
            Texture3D texture,
            ResourceTracker resourceTracker,
            int sliceIndex
        )
        {
            // MostDetailedMip set to sliceIndex, with MipLevels 1, limits sampling to one level:
            // for sliceIndex 2 on a 5-level texture, the shader sees only mip 2, as its level 0.
            var description = new ShaderResourceViewDescription
            {
                Dimension = ShaderResourceViewDimension.Texture3D,
                Format = texture.Description.Format,
                Texture3D = new ShaderResourceViewDescription.Texture3DResource
                {
                    MipLevels = 1,
                    MostDetailedMip = sliceIndex
                }
            };
            return new Texture3dReadView(
                texture,
                resourceTracker,
                ref description
            );
        }
        public ShaderResourceView View => view;
        public SharpDX.Direct3D11.Texture3D ParentTexture => parentTexture;
        /// <summary>
        /// Unregisters first, then disposes the view and parentTexture, which is either the
        /// QueryInterface reference or, for FromNative, the texture passed in.
        /// </summary>
        public void Dispose()
        {
            resourceTracker.UnRegisterView(view);
            Utilities.SafeDispose(ref view);
            Utilities.SafeDispose(ref parentTexture);
        }
    }
}
