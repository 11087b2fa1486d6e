/*
 * Wraps one unlit textured material as a graph node. The constructor creates it. Self writes the
 * texture view, sampler state and tint colour into it and returns the same instance on every call,
 * so the last call's inputs apply to every holder. Dispose releases the material, while the
 * texture and sampler passed in are not disposed here.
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
    public class UnlitPixelMaterialTextured : IDisposable {
        private Direct3D11GraphicsDevice graphicsDevice;
        private UnlitTexturedMaterial material;

        /// <summary>
        /// Throws ArgumentNullException for a null device; the material is created once.
        /// </summary>
        public UnlitPixelMaterialTextured(Direct3D11GraphicsDevice graphicsDevice) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            this.material = new UnlitTexturedMaterial(graphicsDevice);
        }

        /// <summary>
        /// The view and sampler are stored as given, null included.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.pixelmaterials.unlittextured",
            "UnlitTextured",
            "Direct3D11",
            SubCategory = "PixelMaterials",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IDirect3D11PixelMaterial Self(Texture2dReadView readView, D3D.SamplerState samplerState, [Default(1.0f)]Color4 color) {
            material.InputTexture = readView;
            material.InputSampler = samplerState;
            material.Color = color;
            return material;
        }

        #region IDisposable Support
        /// <summary>
        /// Releases only the owned material.
        /// </summary>
        public void Dispose() {
            Core.Utilities.SafeDispose(ref material);
        }

        #endregion
    }

}
