/*
 * Wraps a single unlit solid-colour material as a graph node. The constructor creates the material
 * from the device. Self sets its Color and returns that same instance every time, so all callers
 * share one object whose colour is whatever the last Self call set. Dispose releases it.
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
    public class UnlitPixelMaterialNode : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UnlitSolidColorMaterial material;

        /// <summary>
        /// Throws ArgumentNullException for a null device.
        /// </summary>
        public UnlitPixelMaterialNode(Direct3D11GraphicsDevice graphicsDevice) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new UnlitSolidColorMaterial(graphicsDevice);
        }

        /// <summary>
        /// Returns the owned material rather than a copy, so a colour change reaches every holder.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.pixelmaterials.unlitsolidcolor",
            "UnlitSolidColor",
            "Direct3D11",
            SubCategory = "PixelMaterials",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IDirect3D11PixelMaterial Self([Default(1.0f)]Color4 color) {
            this.material.Color = color;
            return material;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposing here ends the material handed out by Self.
        /// </summary>
        public void Dispose() {
            Core.Utilities.SafeDispose(ref material);
        }

        #endregion
    }

}
