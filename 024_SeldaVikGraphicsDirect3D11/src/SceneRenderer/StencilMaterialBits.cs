/*
 * Flag bits for stencil material options. Each is a distinct power of two from 1 to 64, so they
 * combine with OR; for example, PixelWrite | NoShading is 3.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [Flags]
    public enum StencilMaterialBits
    {
        None = 0,
        PixelWrite = 1,
        NoShading = 1 << 1,
        ForceToGlowPass = 1 << 2,
        IgnoreInGlowPass = 1 << 3,
        ComplexPixel = 1 << 4,
        DisableShadowReceive = 1 << 5,
        AddPlanarReflection = 1 << 6,
    }
}
