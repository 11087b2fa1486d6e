/*
 * Exposes one displacement-map tessellator as an operator output and reconfigures it from the
 * operator inputs on each call. The constructor creates a single DisplacementMapTesselator. Flat
 * copies the mode, texture, factors and enabled flag into it and returns that same instance.
 * Dispose releases it.
 */
using System;
using SharpDX;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Runtime.Attributes;

    [ServiceImporter]
    public class DisplacementTextureTesselators : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        struct cbFactors
        {
            public Vector4 tesselFactors;
            public float heightMapMipLevel;
            public float heightScale;
        }
        DisplacementMapTesselator tesselator;
        public DisplacementTextureTesselators(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            tesselator = new DisplacementMapTesselator(graphicsDevice);
        }

        [MetadataAttribute(
            "flt.library.graphics.direct3d11.forward.tesselator",
            "Tesselator",
            "Direct3D11",
            SubCategory = "",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public IDirect3D11Tesselator Flat(
            [Default(TesselationMode.Flat)]
            TesselationMode tesselationMode,
            float tesselationFactor = 1,
            float mipLevel = 0.1f,
            float scale = 1f,
            [Order(5)]
            Texture2dReadView displacementMapTexture = null,
            [Order(6)]
            bool enabled = true)
        {
            // Every call changes and returns the same object, so all holders of it see the
            // settings from the most recent call.
            tesselator.Enabled = enabled;
            tesselator.TesselationMode = tesselationMode;
            tesselator.DisplacementMapTexture = displacementMapTexture;
            // The single factor is copied into all four components. For example, 4 gives (4, 4, 4,
            // 4).
            tesselator.Factors.tesselFactors = new Vector4(tesselationFactor);
            tesselator.Factors.heightMapMipLevel = mipLevel;
            tesselator.Factors.heightScale = scale;
            return tesselator;
        }


        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref tesselator);
        }
    }
}
