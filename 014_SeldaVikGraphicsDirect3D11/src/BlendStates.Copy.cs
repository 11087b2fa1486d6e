/*
 * Builds a fixed table of Direct3D 11 blend states from one device when constructed, hands them
 * out by preset index, and releases them all in Dispose. A single render-target description is
 * changed step by step and copied into every target slot before each state is created. Each preset
 * therefore inherits every field the previous preset left set, so the order of the blocks matters.
 * GetState casts the preset enum straight to an array index, so enum values and array positions
 * must agree.
 */
using System;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class holds a list of default Blend state objects.
    /// DON'T FORGET TO CALL DISPOSE() ON THIS OBJECT!
    /// </summary>
    public class BlendStates : IDisposable
    {
        /// <summary>
        /// Indexed by the integer value of BlendStatePreset; created in the constructor and
        /// released together in Dispose.
        /// </summary>
        D3D11.BlendState[] defaultStates;

        /// <summary>
        /// Constructs the holder class
        /// </summary>
        public BlendStates(D3D11.Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // 0xb gives eleven slots, and the constructor below fills indices 0 to 8.
            defaultStates = new D3D11.BlendState[0xb];

            var description = new D3D11.BlendStateDescription();
            description.AlphaToCoverageEnable = false;
            description.IndependentBlendEnable = false;

            // All other fields take the Direct3D 11 default blend settings, set here
            var targetDesc = new D3D11.RenderTargetBlendDescription();
            // Blending off with factors One and Zero and operation Add means the source replaces
            // the target. For example, source 0.3 over target 0.9 gives 1×0.3 + 0×0.9 = 0.3.
            targetDesc.IsBlendEnabled = false;
            targetDesc.SourceBlend = D3D11.BlendOption.One;
            targetDesc.DestinationBlend = D3D11.BlendOption.Zero;
            targetDesc.BlendOperation = D3D11.BlendOperation.Add;
            targetDesc.SourceAlphaBlend = D3D11.BlendOption.One;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.Zero;
            targetDesc.AlphaBlendOperation = D3D11.BlendOperation.Add;
            targetDesc.RenderTargetWriteMask = D3D11.ColorWriteMaskFlags.All;

            description.ApplyToAllTargets(ref targetDesc);
            // Preset 0 has to be created before targetDesc is changed, because every later preset
            // is built by mutating this same description.
            defaultStates[0] = new D3D11.BlendState(device, description); //default

            /////////////////////////////////////////////
            // Blend functions
            /////////////////////////////////////////////

            // Alpha blending
            targetDesc.IsBlendEnabled = true;
            // Standard alpha blend: result = src×srcA + dest×(1−srcA). With srcA 0.25, src 1.0 and
            // dest 0.0 this gives 0.25.
            targetDesc.SourceBlend = D3D11.BlendOption.SourceAlpha;
            targetDesc.DestinationBlend = D3D11.BlendOption.InverseSourceAlpha;
            targetDesc.BlendOperation = D3D11.BlendOperation.Add;

            // Alpha uses the same factors, so the stored alpha is srcA² + destA×(1−srcA). For
            // example, 0.5 over 1.0 gives 0.25 + 0.5 = 0.75.
            targetDesc.SourceAlphaBlend = D3D11.BlendOption.SourceAlpha;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.InverseSourceAlpha;
            targetDesc.AlphaBlendOperation = D3D11.BlendOperation.Add;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[1] = new D3D11.BlendState(device, description);

            // Additive standard blending (alpha determines seethrough amount, color from source)
            targetDesc.SourceBlend = D3D11.BlendOption.One;
            // BlendOperation is not set again and stays Add from the alpha preset, so result = src
            // + dest. A source of 0.6 on a target of 0.7 gives 1.3, which a normalized target
            // clamps to 1.0.
            targetDesc.DestinationBlend = D3D11.BlendOption.One;

            targetDesc.SourceAlphaBlend = D3D11.BlendOption.One;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.One;
            targetDesc.AlphaBlendOperation = D3D11.BlendOperation.Add;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[2] = new D3D11.BlendState(device, description);

            // Additive alpha blending (alpha determines seethrough amount, color from alpha & source)
            targetDesc.SourceBlend = D3D11.BlendOption.SourceAlpha;
            // The source is scaled by its alpha before adding: src 0.8 with srcA 0.5 on dest 0.2
            // gives 0.4 + 0.2 = 0.6.
            targetDesc.DestinationBlend = D3D11.BlendOption.One;

            // Alpha factors Zero and One leave the target's alpha as it was, whatever the source
            // alpha is.
            targetDesc.SourceAlphaBlend = D3D11.BlendOption.Zero;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.One;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[3] = new D3D11.BlendState(device, description);

            // Multiplicative blending (dest * source)
            targetDesc.SourceBlend = D3D11.BlendOption.DestinationColor;
            // Result = src×dest + dest×(1−srcA), with both operations still Add from earlier. With
            // an opaque source this is a pure multiply: 0.5 on 0.8 gives 0.4 + 0 = 0.4.
            targetDesc.DestinationBlend = D3D11.BlendOption.InverseSourceAlpha;

            // Alpha follows the same pattern: srcA×destA + destA×(1−srcA).
            targetDesc.SourceAlphaBlend = D3D11.BlendOption.DestinationAlpha;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.InverseSourceAlpha;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[4] = new D3D11.BlendState(device, description);

            // Max pixel blending (higher pixel takes precendence)
            targetDesc.SourceBlend = D3D11.BlendOption.One;
            // With Maximum, Direct3D 11 ignores the source and destination factors and keeps the
            // larger value per channel, so 0.3 against 0.7 keeps 0.7.
            targetDesc.DestinationBlend = D3D11.BlendOption.One;
            targetDesc.BlendOperation = D3D11.BlendOperation.Maximum;

            targetDesc.SourceAlphaBlend = D3D11.BlendOption.One;
            targetDesc.DestinationAlphaBlend = D3D11.BlendOption.One;
            targetDesc.AlphaBlendOperation = D3D11.BlendOperation.Maximum;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[5] = new D3D11.BlendState(device, description);

            // Min pixel blending (lower pixel takes precendence) mainly used for rendering shadows
            targetDesc.BlendOperation = D3D11.BlendOperation.Minimum;
            // Only the operations change here; the One factors carry over from the Max preset, so
            // this block relies on running right after it.
            targetDesc.AlphaBlendOperation = D3D11.BlendOperation.Minimum;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[6] = new D3D11.BlendState(device, description);

            // No writes, useful for profiling and stuff
            targetDesc.IsBlendEnabled = false;
            // Blending is off and no channel is written, so the target is left untouched. The
            // Minimum operations still in targetDesc have no effect while blending is disabled.
            targetDesc.RenderTargetWriteMask = D3D11.ColorWriteMaskFlags.None;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[7] = new D3D11.BlendState(device, description);

            // Own shader blending
            targetDesc.IsBlendEnabled = false;
            // Restores the full write mask after the no-write preset. With blending off, the
            // source replaces the target, as in preset 0.
            targetDesc.RenderTargetWriteMask = D3D11.ColorWriteMaskFlags.All;

            description.ApplyToAllTargets(ref targetDesc);
            defaultStates[8] = new D3D11.BlendState(device, description);
        }

        public SharpDX.Direct3D11.BlendState GetState(BlendStatePreset preset)
        {
            // The preset's integer value is the index with no range check, so a value outside 0 to
            // 10 throws IndexOutOfRangeException.
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes all default state objects. After calling this all states will become invalid
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
