/*
 * Creates thirteen Direct3D 11 blend states from a device, hands them out by BlendStatePreset
 * through GetState, and releases them together in Dispose. The constructor keeps one render-target
 * description and edits it step by step. Each preset therefore inherits every field that earlier
 * steps left behind, and moving a block changes the states after it. CombinedRenderStates keeps
 * references to states returned here, so Dispose must come after their last use.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A collection of default blend states.
    /// </summary>
    public class BlendStates : IDisposable
    {
        /// <summary>
        /// Slot i holds the state for the preset whose integer value is i; only the constructor
        /// writes to it.
        /// </summary>
        private BlendState[] defaultStates;

        /// <summary>
        /// Creates a collection of default blend states.
        /// </summary>
        /// <param name="device">Direct3D11 device interface.</param>
        public BlendStates(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Sized for the thirteen assignments below; a preset value outside 0 to 12 makes its
            // assignment throw.
            defaultStates = new BlendState[13];
            BlendStateDescription description = new BlendStateDescription()
            {
                AlphaToCoverageEnable = false,
                IndependentBlendEnable = false
            };

            // Base settings have blending off and all four channels written, so shader output
            // replaces the target; the factors only take effect once IsBlendEnabled is switched
            // on.
            RenderTargetBlendDescription renderTargetDescription = new RenderTargetBlendDescription
            {
                IsBlendEnabled = false,
                AlphaBlendOperation = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                DestinationAlphaBlend = BlendOption.Zero,
                DestinationBlend = BlendOption.Zero,
                RenderTargetWriteMask = ColorWriteMaskFlags.All,
                SourceAlphaBlend = BlendOption.One,
                SourceBlend = BlendOption.One
            };

            // Each preset passes the edited render-target description through ApplyToAllTargets
            // and builds its state from the returned description. With IndependentBlendEnable
            // false, Direct3D applies the first target's settings to every target.
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.NoBlending] = new BlendState(device, description);     // 0

            // Blending is still off, but alpha is masked out of writes, so color is overwritten
            // and the target keeps its alpha.
            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.Red | ColorWriteMaskFlags.Green | ColorWriteMaskFlags.Blue;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.ReplaceColorKeepAlpha] = new BlendState(device, description);     // 10

            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.All;
            // Standard alpha blend: result = src * srcAlpha + dst * (1 - srcAlpha). For example,
            // src 1.0 with alpha 0.25 over dst 0.0 gives 0.25; alpha stays One/Zero, so the target
            // alpha becomes the source alpha.
            renderTargetDescription.IsBlendEnabled = true;
            renderTargetDescription.SourceBlend = BlendOption.SourceAlpha;
            renderTargetDescription.DestinationBlend = BlendOption.InverseSourceAlpha;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.Normal] = new BlendState(device, description);      // 1

            // Same blend as Normal, but alpha is not written; the next block restores the full
            // mask for the presets after it.
            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.Red | ColorWriteMaskFlags.Green | ColorWriteMaskFlags.Blue;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.AlphaBlendRGBA] = new BlendState(device, description);     // 12

            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.All;
            // Additive: src + dst, so 0.6 + 0.7 = 1.3, which a normalized target clamps to 1.0.
            renderTargetDescription.SourceBlend = BlendOption.One;
            renderTargetDescription.DestinationBlend = BlendOption.One;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.Additive] = new BlendState(device, description);        // 2

            // Premultiplied: result = src + dst * (1 - srcAlpha). For example, src 0.25 with alpha
            // 0.25 over dst 1.0 gives 0.25 + 0.75 = 1.0.
            renderTargetDescription.SourceBlend = BlendOption.One;
            renderTargetDescription.DestinationBlend = BlendOption.InverseSourceAlpha;

            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.PremultipliedAlpha] = new BlendState(device, description);      // 3

            // Adds the source weighted by its alpha: result = src * srcAlpha + dst.
            renderTargetDescription.SourceBlend = BlendOption.SourceAlpha;
            renderTargetDescription.DestinationBlend = BlendOption.One;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.AdditiveAlpha] = new BlendState(device, description);        // 4

            // Multiply: result = src * dst, so 0.5 * 0.8 = 0.4.
            renderTargetDescription.SourceBlend = BlendOption.DestinationColor;
            renderTargetDescription.DestinationBlend = BlendOption.Zero;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.Multiply] = new BlendState(device, description);        // 5

            // Alpha is multiplied as well. AlphaToCoverageEnable is set for this state only and
            // reset right after, because the description carries over into every later preset.
            renderTargetDescription.SourceAlphaBlend = BlendOption.DestinationAlpha;
            renderTargetDescription.DestinationAlphaBlend = BlendOption.Zero;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            description.AlphaToCoverageEnable = true;
            defaultStates[(int)BlendStatePreset.AlphaToCoverage] = new BlendState(device, description);        // 11
            description.AlphaToCoverageEnable = false;

            // Restores the One/Zero alpha factors so later presets write the source alpha.
            renderTargetDescription.SourceAlphaBlend = BlendOption.One;
            renderTargetDescription.DestinationAlphaBlend = BlendOption.Zero;
            description = description.ApplyToAllTargets(ref renderTargetDescription);

            // Weights by the target's stored alpha: result = src * dstAlpha + dst * (1 -
            // dstAlpha).
            renderTargetDescription.SourceBlend = BlendOption.DestinationAlpha;
            renderTargetDescription.DestinationBlend = BlendOption.InverseDestinationAlpha;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.TargetAlphaBlend] = new BlendState(device, description);      // 6

            // Weights by the blend factor supplied when the state is bound to the device context,
            // not by any pixel alpha.
            renderTargetDescription.SourceBlend = BlendOption.BlendFactor;
            renderTargetDescription.DestinationBlend = BlendOption.InverseBlendFactor;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.ConstantAlphaBlend] = new BlendState(device, description);      // 7

            // Color factors Zero/One leave color unchanged, and the mask allows alpha writes only,
            // so just alpha is replaced by the source alpha.
            renderTargetDescription.SourceBlend = BlendOption.Zero;
            renderTargetDescription.DestinationBlend = BlendOption.One;
            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.Alpha;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.ReplaceAlpha] = new BlendState(device, description);      // 8

            // Every factor keeps the destination and the write mask is None, so drawing with this
            // state changes no target pixel.
            renderTargetDescription.SourceBlend = BlendOption.Zero;
            renderTargetDescription.SourceAlphaBlend = BlendOption.Zero;
            renderTargetDescription.DestinationBlend = BlendOption.One;
            renderTargetDescription.DestinationAlphaBlend = BlendOption.One;
            renderTargetDescription.RenderTargetWriteMask = ColorWriteMaskFlags.None;
            description = description.ApplyToAllTargets(ref renderTargetDescription);
            defaultStates[(int)BlendStatePreset.Keep] = new BlendState(device, description);      // 9
        }

        /// <summary>
        /// Gets a default blend state.
        /// </summary>
        /// <param name="preset">Abstract identifier of the state.</param>
        /// <returns>The blend state.</returns>
        public BlendState GetState(BlendStatePreset preset)
        {
            // Unchecked lookup; a value outside the filled range throws IndexOutOfRangeException.
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The states disposed here are the same objects that GetState returned.
            Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
