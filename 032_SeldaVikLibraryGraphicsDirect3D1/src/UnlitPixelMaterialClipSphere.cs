/*
 * Exposes a graph node that returns an unlit solid-colour pixel material clipped by a bounding
 * sphere. The node owns one material created from the device. Each Self call overwrites that
 * material's Data with the new colour and sphere and returns the same instance, so every consumer
 * sees the latest values. Dispose disposes the material, so the returned object must not outlive
 * the node.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct2D1;
using System;
using D3D = SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11 {
    [ServiceImporter]
    public class UnlitPixelMaterialClipSphere : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UnlitSolidColorWithClipSphereMaterial material;

        /// <summary>
        /// Throws ArgumentNullException for a null device; otherwise creates the single material
        /// instance here.
        /// </summary>
        public UnlitPixelMaterialClipSphere(Direct3D11GraphicsDevice graphicsDevice) {
            if (graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new UnlitSolidColorWithClipSphereMaterial(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.pixelmaterials.unlitclipsphere",
            "UnlitClipSphere",
            "Direct3D11",
            SubCategory = "PixelMaterials",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IDirect3D11PixelMaterial Self([Default(1.0f)] Color4 color, BoundingSphere boundingSphere) {
            // Colour and sphere are assigned together as one struct, replacing the whole Data
            // value at once.
            var materialDdata = new UnlitSolidColorWithClipSphereMaterial.MaterialData() {
                color = color,
                boundingSphere = boundingSphere
            };
            this.material.Data = materialDdata;
            return material;
        }

        #region IDisposable Support
        /// <summary>
        /// Releases the material that Self handed out to consumers.
        /// </summary>
        public void Dispose() {
            Core.Utilities.SafeDispose(ref material);
        }

        #endregion
    }

}
