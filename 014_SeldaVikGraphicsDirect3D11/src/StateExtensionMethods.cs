using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A library of state extensions, which only make working with state objects easier.
    /// </summary>
    public static class StateExtensionMethods
    {
        /// <summary>
        /// Applies the same sampler mode to all UVW values
        /// </summary>
        public static SamplerStateDescription ApplyUniformAddressMode(this SamplerStateDescription description,
            TextureAddressMode mode)
        {
            // The description arrives by value, so only the returned copy carries the new modes.
            description.AddressU = mode;
            description.AddressV = mode;
            description.AddressW = mode;
            return description;
        }

        /// <summary>
        /// Applies a border color to the sampler description
        /// </summary>
        public static SamplerStateDescription ApplyBorderColor(this SamplerStateDescription description,
            Color4 borderColor)
        {
            description.BorderColor = borderColor;
            return description;
        }

        /// <summary>
        /// Applies the same target description to all blend targets
        /// </summary>
        public static BlendStateDescription ApplyToAllTargets(this BlendStateDescription description,
            ref RenderTargetBlendDescription targetDesc)
        {
            // RenderTarget is an array, so the copied description shares it with the caller's, and
            // the caller's targets change as well as the returned ones. targetDesc is taken by ref
            // but never written.
            for (var i = 0; i < description.RenderTarget.Length; i++)
            {
                description.RenderTarget[i] = targetDesc;
            }
            return description;
        }

        /// <summary>
        /// Applies the same target description to all blend targets
        /// </summary>
        public static BlendStateDescription1 ApplyToAllTargets1(this BlendStateDescription1 description,
            ref RenderTargetBlendDescription1 targetDesc)
        {
            for (var i = 0; i < description.RenderTarget.Length; i++)
            {
                description.RenderTarget[i] = targetDesc;
            }
            return description;
        }
    }
}
